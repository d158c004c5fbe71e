/*
 * Reads the annotated components of a compiled assembly into an XML description and saves it to
 * the given file; it needs exactly two arguments.
 */
using System;
using System.Xml;

namespace BrariVan.Utility.CodeGeneration
{
	public class CreateServiceXmlFile
	{
		#region Main

		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: CreateServiceXmlFile.exe <component assembly> <xml file>");
				return 1;
			}
			XmlDocument doc = CodeGenerationHelper.instance().GetComponentXMLDocument(args[0]);
			doc.Save(args[1]);
			return 0;
		}

		#endregion
	}
}
