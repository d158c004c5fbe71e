// A plain stand-in for CodeSmith Generator's console (CodeSmithConsole.exe), a commercial
// template engine that can't be had here. It takes /p:<property set> /t:<template> /out:<file>
// (and ignores /nologo), drops the template's <%@ ... %> directive lines and replaces each
// <%= Name %> with that property's value, once for each propertySet in the file. No other
// template syntax.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace CodeSmith
{
	public class CodeSmithConsole
	{
		#region Main

		public static int Main(string[] args)
		{
			string propertySetFile = null;
			string templateFile = null;
			string outputFile = null;
			foreach (string arg in args)
			{
				if (arg.StartsWith("/p:"))
				{
					propertySetFile = arg.Substring(3);
				}
				else if (arg.StartsWith("/t:"))
				{
					templateFile = arg.Substring(3);
				}
				else if (arg.StartsWith("/out:"))
				{
					outputFile = arg.Substring(5);
				}
			}
			foreach (string file in new string[] { propertySetFile, templateFile })
			{
				if (file == null || !File.Exists(file))
				{
					Console.Error.WriteLine("CodeSmithConsole: file not found: " + file);
					return 1;
				}
			}

			StringBuilder template = new StringBuilder();
			foreach (string line in File.ReadAllLines(templateFile))
			{
				if (!line.TrimStart().StartsWith("<%@"))
				{
					template.AppendLine(line);
				}
			}

			XmlDocument doc = new XmlDocument();
			doc.Load(propertySetFile);
			StringBuilder output = new StringBuilder();
			foreach (XmlNode propertySet in doc.SelectNodes("codeSmith/propertySet"))
			{
				Dictionary<string, string> properties = GetProperties(propertySet);
				output.Append(Regex.Replace(template.ToString(), @"<%=\s*(\w+)\s*%>", delegate(Match match)
				{
					string value;
					return properties.TryGetValue(match.Groups[1].Value, out value) ? value : "";
				}));
			}
			File.WriteAllText(outputFile, output.ToString());
			return 0;
		}

		#endregion

		#region Private Methods

		private static Dictionary<string, string> GetProperties(XmlNode propertySet)
		{
			Dictionary<string, string> properties = new Dictionary<string, string>();
			foreach (XmlElement property in propertySet.SelectNodes("property[@name]"))
			{
				string value = property.InnerText;
				if (property.SelectSingleNode("stringList") != null)
				{
					List<string> strings = new List<string>();
					foreach (XmlNode node in property.SelectNodes("stringList/string"))
					{
						strings.Add(node.InnerText);
					}
					value = string.Join(", ", strings.ToArray());
				}
				properties[property.GetAttribute("name")] = value;
			}
			return properties;
		}

		#endregion
	}
}
