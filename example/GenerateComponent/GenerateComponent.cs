/*
 * Turns one annotated component source file into an XML description and saves it as the component
 * name plus .xml in the working directory. Each helper generator then reads that file, and the web
 * service's .asmx file is written last. Returns 1 on a wrong argument count or when the file holds
 * no component.
 */
using System;
using System.Xml;

namespace BrariVan.Utility.CodeGeneration.Example
{
	public class GenerateComponent
	{
		#region Main

		public static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: GenerateComponent.exe <component source file>");
				return 1;
			}
			CodeGenerationHelper helper = CodeGenerationHelper.instance();
			XmlDocument doc = helper.GetComponentXMLDocumentFromSourceFile(args[0]);
			if (doc.DocumentElement == null)
			{
				Console.Error.WriteLine(args[0] + " holds no component: it needs [ComponentName] and [ComponentType]");
				return 1;
			}

			string componentName = helper.GetRootProperty(doc, "ComponentName");
			string xmlFileName = componentName + ".xml";
			// The XML has to be saved before the generator calls, because each of them reads it by
			// file name and none takes the document itself.
			doc.Save(xmlFileName);
			helper.GenerateComponentInterface(componentName, xmlFileName);
			helper.GenerateComponentFramework(componentName, xmlFileName);
			helper.GenerateComponentFactory(componentName, xmlFileName);
			helper.GenerateComponentImplStub(componentName, xmlFileName);
			helper.GenerateComponentIImplStub(componentName, xmlFileName);
			helper.GenerateComponentException(componentName, xmlFileName);
			helper.CreateASMXFile(componentName, helper.GetNameSpace(doc));
			return 0;
		}

		#endregion
	}
}
