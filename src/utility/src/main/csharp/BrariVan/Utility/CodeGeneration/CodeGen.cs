/*
 * Turns component descriptions into XML property sets for an external template-driven code
 * generator, then runs that generator to write C# files. A description can come from three
 * sources: a fixed starter document, a line-by-line text scan of an abstract component source
 * file, or reflection over a compiled assembly. The source-file scan also resolves each DAO method
 * attribute against types loaded from a DAO assembly. GenerateCode and CreateComponentXmlFile
 * launch child processes and wait for them to exit. GetRootProperty reads single values back out
 * of any of these documents. Settings come from app config and are held in static fields, which
 * the singleton's constructor fills.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Configuration;

namespace BrariVan.Utility.CodeGeneration
{
	/// <summary>
	/// Singleton reached through instance(). The static settings it uses are only filled when the
	/// first instance is built, so call instance() before any generation method.
	/// </summary>
	public class CodeGenerationHelper
	{
		#region Constant Strings

		/// <summary>
		/// Executable started by CreateComponentXmlFile, with no directory prefix, so it is looked
		/// up by the operating system's usual rules.
		/// </summary>
		private static string CreateServiceXmlFileExecutable = "CreateServiceXmlFile.exe";
		/// <summary>
		/// Directory prefix for the generator executable. The constructor can replace it from
		/// config, and GenerateCode joins it to the executable name by plain string concatenation,
		/// so a replacement value must end with a path separator.
		/// </summary>
		private static string RelativeCodeSmithLocation = @"T:\Output\Bin\";

		private const string ComponentFrameworkProjectConfigKey = "ComponentFrameworkProject";
		private const string ComponentImplStubTemplateNameConfigKey = "ComponentImplStubTemplateName";
		private const string ComponentIImplStubTemplateNameConfigKey = "ComponentIImplStubTemplateName";
		private const string ComponentFactoryTemplateNameConfigKey = "ComponentFactoryTemplateName";
		private const string ComponentFrameworkTemplateNameConfigKey = "ComponentFrameworkTemplateName";
		private const string ComponentInterfaceTemplateNameConfigKey = "ComponentInterfaceTemplateName";
		private const string CodesmithExecutableConfigKey = "CodeSmithExecutable";
		private const string CodeSmithLocationConfigKey = "CodeSmithLocation";
        private const string ComponentExceptionTemplateNameConfigKey = "ComponentExceptionTemplateName";

		#endregion

		#region Variables

		/// <summary>
		/// Lazily created sole instance. Its constructor is the only code that assigns the static
		/// template names below.
		/// </summary>
		private static CodeGenerationHelper _instance = null;
		/// <summary>
		/// Each of these is null when its config key is absent, because AppSettings returns null
		/// for missing keys. A null template name reaches the generator command line as an empty
		/// quoted argument.
		/// </summary>
		private static String ComponentFrameworkProject;
		private static String ComponentImplStubTemplateName;
		private static String ComponentIImplStubTemplateName;
		private static String ComponentFactoryTemplateName;
		private static String ComponentFrameworkTemplateName;
		private static String ComponentInterfaceTemplateName;
		private static String CodesmithExecutable;
        private static String ComponentExceptionTemplateName;

        /// <summary>
        /// Gates the Debug helper. Nothing shown sets it to true, so debug tracing stays off unless
        /// this initializer changes.
        /// </summary>
        private bool _debug = false;

		#endregion

		#region Constructors

		/// <summary>
		/// Reads every template name from app settings once. It then applies two fallbacks: a
		/// default executable name when the setting is missing or empty, and an optional override
		/// of the executable directory.
		/// </summary>
		private CodeGenerationHelper()
		{
			ComponentFrameworkProject = ConfigurationManager.AppSettings[ComponentFrameworkProjectConfigKey];
			ComponentImplStubTemplateName = ConfigurationManager.AppSettings[ComponentImplStubTemplateNameConfigKey];
			ComponentIImplStubTemplateName = ConfigurationManager.AppSettings[ComponentIImplStubTemplateNameConfigKey];
			ComponentFactoryTemplateName = ConfigurationManager.AppSettings[ComponentFactoryTemplateNameConfigKey];
			ComponentFrameworkTemplateName = ConfigurationManager.AppSettings[ComponentFrameworkTemplateNameConfigKey];
			ComponentInterfaceTemplateName = ConfigurationManager.AppSettings[ComponentInterfaceTemplateNameConfigKey];
			CodesmithExecutable = ConfigurationManager.AppSettings[CodesmithExecutableConfigKey];
            ComponentExceptionTemplateName = ConfigurationManager.AppSettings[ComponentExceptionTemplateNameConfigKey];
			if (CodesmithExecutable == null || "".Equals(CodesmithExecutable))
			{
				CodesmithExecutable = "CodeSmithConsole.exe";
			}
			String codeSmithLocation = ConfigurationManager.AppSettings[CodeSmithLocationConfigKey];
			if (codeSmithLocation != null && !"".Equals(codeSmithLocation))
			{
				RelativeCodeSmithLocation = codeSmithLocation;
			}
		}
		#endregion

		#region Static Methods
		/// <summary>
		/// Builds the helper on first call and returns the same object after that, so the config is
		/// read only once per process.
		/// </summary>
		public static CodeGenerationHelper instance()
		{
			if (_instance == null)
				_instance = new CodeGenerationHelper();
			return _instance;
		}
		#endregion


		/// <summary>
		/// Builds a starter description for a component that has no source yet. Its property layout
		/// matches what GetComponentXMLDocumentFromSourceFile produces, minus ClassName, so the
		/// same templates can consume either. It holds a single placeholder method, HelloWorld with
		/// return type System.String and no parameters, marked visible. BOMDomains is empty, and
		/// GeneratedDAOMethods has no stringList at all.
		/// </summary>
		public XmlDocument GetInitialComponentXMLDocument(string componentName, string componentType, string componentLayer, string implementationName, string initialNameSpace)
		{
			XmlDocument doc = new System.Xml.XmlDocument();
			System.Xml.XmlElement codeSmithElement = doc.CreateElement("codeSmith");
			doc.AppendChild(codeSmithElement);

			Console.WriteLine("componentName = " + componentName + " initialNameSpace = " +
				initialNameSpace);

			XmlElement propertySetElement = doc.CreateElement("propertySet");

			XmlElement componentNameElement = doc.CreateElement("property");
			componentNameElement.SetAttribute("name", "ComponentName");
			componentNameElement.InnerText = componentName;

			XmlElement componentTypeElement = doc.CreateElement("property");
			componentTypeElement.SetAttribute("name", "ComponentType");
			componentTypeElement.InnerText = componentType;

			XmlElement componentLayerElement = doc.CreateElement("property");
			componentLayerElement.SetAttribute("name", "ComponentLayer");
			componentLayerElement.InnerText = componentLayer;

			XmlElement nameSpaceElement = doc.CreateElement("property");
			nameSpaceElement.SetAttribute("name", "NameSpace");
			nameSpaceElement.InnerText = initialNameSpace;

			XmlElement implementationNameElement = doc.CreateElement("property");
			implementationNameElement.SetAttribute("name", "ImplementationName");
			implementationNameElement.InnerText = implementationName;

			XmlElement usingsElement = doc.CreateElement("property");
			usingsElement.SetAttribute("name", "Usings");
            // Same comma-separated form that the source-file scan builds from the using lines it
            // collects.
            usingsElement.InnerText = "System,System.Collections,System.Text,BrariVan.Utility.CodeGeneration,BrariVan.Framework.Component";

			XmlElement componentMethodNamesElement = doc.CreateElement("property");
			componentMethodNamesElement.SetAttribute("name", "ComponentMethodNames");
			// The ComponentMethodNames and ComponentMethodTypes string lists are parallel. Entry i
			// of one describes the same method as entry i of the other, so every method added here
			// needs exactly one matching type entry.
			XmlElement componentMethodNamesStringListElement = doc.CreateElement("stringList");

			XmlElement helloWorldElement = doc.CreateElement("string");
			// Method entries are encoded as returnType:methodName:parameters, with NONE standing
			// for an empty parameter list. The source parser emits the same format.
			helloWorldElement.InnerText = "System.String:HelloWorld:NONE";
			componentMethodNamesStringListElement.AppendChild(helloWorldElement);
			componentMethodNamesElement.AppendChild(componentMethodNamesStringListElement);

			XmlElement componentMethodTypesElement = doc.CreateElement("property");
			componentMethodTypesElement.SetAttribute("name", "ComponentMethodTypes");
			XmlElement componentMethodTypesStringListElement = doc.CreateElement("stringList");
			XmlElement visibleElement = doc.CreateElement("string");
			visibleElement.InnerText = "visible";
			componentMethodTypesStringListElement.AppendChild(visibleElement);
			componentMethodTypesElement.AppendChild(componentMethodTypesStringListElement);

			// stuff for BOMs
			XmlElement bomDomainsElement = doc.CreateElement("property");
			bomDomainsElement.SetAttribute("name", "BOMDomains");
			bomDomainsElement.InnerText = "";

			XmlElement generatedDAOMethodsElement = doc.CreateElement("property");
			generatedDAOMethodsElement.SetAttribute("name", "GeneratedDAOMethods");

			propertySetElement.AppendChild(componentNameElement);
			propertySetElement.AppendChild(componentTypeElement);
			propertySetElement.AppendChild(componentLayerElement);
			propertySetElement.AppendChild(nameSpaceElement);
			propertySetElement.AppendChild(implementationNameElement);
			propertySetElement.AppendChild(usingsElement);
			propertySetElement.AppendChild(componentMethodNamesElement);
			propertySetElement.AppendChild(componentMethodTypesElement);
			propertySetElement.AppendChild(bomDomainsElement);
			propertySetElement.AppendChild(generatedDAOMethodsElement);

			codeSmithElement.AppendChild(propertySetElement);

			return doc;

		}

		/// <summary>
		/// Uses NONE as the implementation name when the caller supplies none.
		/// </summary>
		public XmlDocument GetComponentXMLDocumentFromSourceFile(string sourceFile)
		{
			return GetComponentXMLDocumentFromSourceFile(sourceFile, "NONE");
		}

		/// <summary>
		/// Scans a C# source file line by line as text, not through a compiler, and collects four
		/// things. These are the component attributes, the class name, the namespace and using
		/// directives, and single-line public abstract method declarations along with any
		/// ComponentMethodType attribute placed just before each one. DAOMethod attributes are then
		/// resolved by reflection into full signatures. Any malformed input ends the whole process
		/// with exit code 1 instead of throwing.
		/// </summary>
		public XmlDocument GetComponentXMLDocumentFromSourceFile(string sourceFile, string implementationName)
		{

			XmlDocument doc = new System.Xml.XmlDocument();
			String componentName = "NONE";
			String classNameSpace = "NONE";
			String componentLayer = "NONE";
			String className = "NONE";
			String componentType = "NONE";
			ArrayList usings = new ArrayList();
			ArrayList componentMethodNames = new ArrayList();
			ArrayList componentMethodTypes = new ArrayList();
			String nameSpaceStr = "namespace";
			String usingStr = "using";
			String componentNameStr = "ComponentName";
			String componentTypeStr = "ComponentType";
			string daoMethodStr = "DAOMethod";
			string componentMethodTypeStr = "ComponentMethodType";
			String abstractClassStr = "public abstract partial class";

			StreamReader sr = new StreamReader(sourceFile);
			// Holds the ComponentMethodType attributes seen since the last abstract method. They
			// are cleared each time a method line is consumed, so each attribute applies only to
			// the next method.
			ArrayList componentMethodTypeAttributes = new ArrayList();
			// vectors for the DAO Methods Codesmith wants
			ArrayList daoMethodList = new ArrayList();
			ArrayList generatedMethodNameList = new ArrayList();
			ArrayList securableOperationsList = new ArrayList();
			ArrayList bomDomainList = new ArrayList();

			while (!sr.EndOfStream)
			{
				String inputLine = sr.ReadLine();
				if (inputLine == null)
				{
					break;
				}
				// Trimming lets the StartsWith checks below match indented lines.
				inputLine = inputLine.Trim();
				// Comment lines and delegate declarations are dropped before any other check runs.
				if (inputLine.StartsWith("//") || inputLine.StartsWith("delegate") || inputLine.StartsWith("public delegate"))
				{
					continue;
				}
				if (inputLine.StartsWith("["))
				{
					if (inputLine.StartsWith("[" + componentNameStr))
					{
						inputLine.Replace(" ", "");
						// Splitting on double quotes puts the first quoted argument at index 1.
						// For example, [ComponentName("Orders")] becomes "[ComponentName(",
						// "Orders", ")]", which yields Orders.
						String[] componentNameArray = inputLine.Split(new Char[] { '\"' });
						componentName = componentNameArray[1];

					}
					else if (inputLine.StartsWith("[" + componentTypeStr))
					{
						inputLine.Replace(" ", "");
						String[] componentTypeArray = inputLine.Split(new Char[] { '\"' });
						componentType = componentTypeArray[1];
					}
					else if (inputLine.StartsWith("[" + componentMethodTypeStr))
					{
						inputLine.Replace(" ", "");
						String[] componentMethodTypeArray = inputLine.Split(new Char[] { '\"' });
						// Stored as a name=value string. The method-line branch later splits it on
						// '=' to recover the value.
						componentMethodTypeAttributes.Add("ComponentMethodType=" + componentMethodTypeArray[1]);
					}
					else if (inputLine.StartsWith("[" + daoMethodStr))
					{
						// Removing spaces makes parameter lists such as "Int32, String" read
						// "Int32,String". The later comparison against reflected
						// ParameterType.Name values relies on this form.
						inputLine = inputLine.Replace(" ", "");
						Debug("DAOMethod: " + inputLine);
						// For [DAOMethod("Dom","OrderDAO.Find(Int32)","FindOrder","Ops")] the
						// split yields quoted values at indexes 1, 3, 5 and 7, separated by comma
						// fragments. So at least 6 parts are needed for the generated name, and 8
						// are needed for the optional fourth value.
						String[] daoMethodArray = inputLine.Split(new Char[] { '\"' });
						if (daoMethodArray.Length < 6)
						{
							Error("** Malformed DAOMethod attribute: " + inputLine);
							System.Environment.Exit(1);
						}

						String bomDomainName = daoMethodArray[1];
						String methodStr = daoMethodArray[3];
						String generatedMethodName = daoMethodArray[5];
						String securableOperations = "NONE";
						if (daoMethodArray.Length >= 8)
						{
							securableOperations = daoMethodArray[7];
						}
						Debug("DAOMethod: " + bomDomainName + ":" + methodStr + ":" + generatedMethodName + ":" + securableOperations);

						daoMethodList.Add(methodStr);
						securableOperationsList.Add(securableOperations);
						generatedMethodNameList.Add(generatedMethodName);
						bomDomainList.Add(bomDomainName);
					}
				}
				else if (inputLine.StartsWith(abstractClassStr))
				{
					// For "public abstract partial class OrderServiceGen", splitting on spaces
					// puts the class name at index 4. This depends on exactly one space between
					// the words.
					String[] classArray = inputLine.Split(new Char[] { ' ' });
					className = classArray[4];


					continue;
				}
				else if (inputLine.StartsWith(nameSpaceStr))
				{
					// For "namespace BrariVan.Business.Orders", index 1 is the full namespace. A
					// later namespace line replaces an earlier one.
					String[] nameSpaceArray = inputLine.Split(new Char[] { ' ' });
					classNameSpace = nameSpaceArray[1];
					continue;
				}
				else if (inputLine.StartsWith(usingStr))
				{
					String[] usingArray = inputLine.Split(new Char[] { ' ' });
					// "using System.Text;" yields System.Text once the semicolon is stripped.
					String actualUsing = usingArray[1].Replace(";", "");
					usings.Add(actualUsing);
					continue;
				}
				else if (inputLine.StartsWith("public abstract") && inputLine.IndexOf('(') != -1 && inputLine.IndexOf(')') != -1
					&& inputLine.IndexOf(';') == inputLine.Length - 1)
				{
					// Drops the 15-character "public abstract" prefix. For "public abstract
					// System.String HelloWorld();" the remainder is "System.String HelloWorld();",
					// which gives return type System.String and method name HelloWorld.
					inputLine = inputLine.Substring(15).Trim();
					String returnType = inputLine.Substring(0, inputLine.IndexOf(' ')).Trim();
					String methodName = inputLine.Substring(inputLine.IndexOf(' ') + 1);
					methodName = methodName.Substring(0, methodName.IndexOf('(')).Trim();
					String parms = "";
					// Parentheses next to each other mean no parameters. Otherwise the text
					// between the first '(' and first ')' is kept verbatim, for example "Order o,
					// int x".
					if (inputLine.IndexOf('(') == inputLine.IndexOf(')') - 1)
					{
						parms = "NONE";
					}
					else
					{
						parms = inputLine.Substring(inputLine.IndexOf('(') + 1);
						parms = parms.Substring(0, parms.IndexOf(')')).Trim();
						if (parms.Length == 0)
						{
							parms = "NONE";
						}
					}

					String componentMethodName = returnType + ":" + methodName + ":" + parms;
					componentMethodNames.Add(componentMethodName);

					String methodType = "NONE";
					// If several ComponentMethodType attributes came before the method, the last
					// one wins. A method with none gets NONE and is dropped later by the visible
					// filter.
					foreach (String cmtStr in componentMethodTypeAttributes)
					{
						if (cmtStr.StartsWith("ComponentMethodType"))
						{
							String[] cmtArray = cmtStr.Split(new Char[] { '=' });
							methodType = cmtArray[1];
						}
					}
					componentMethodTypes.Add(methodType);

					// Clear all component attribute vars so we do not pick up possible
					// 'wrong' sets of attributes for subsequent methods.
					componentMethodTypeAttributes.Clear();
				}
			}
			sr.Close();
			// The layer comes only from the namespace prefix. Any other namespace leaves it as
			// NONE.
			if (classNameSpace.StartsWith("BrariVan.Business"))
			{
				componentLayer = "Business";
			}
			else if (classNameSpace.StartsWith("BrariVan.Core"))
			{
				componentLayer = "Core";
			}


			// ignore components that do not have the attributes specified 
			if (componentName.Equals("NONE") || componentType.Equals("NONE"))
			{
				// Returns a document with no root element. GetRootProperty reads DocumentElement,
				// so callers must check for a root before asking for properties.
				return doc;
			}


			try
			{
				System.Xml.XmlElement codeSmithElement = doc.CreateElement("codeSmith");
				doc.AppendChild(codeSmithElement);

				XmlElement propertySetElement = doc.CreateElement("propertySet");
				XmlElement classNameElement = doc.CreateElement("property");
				classNameElement.SetAttribute("name", "ClassName");
				classNameElement.InnerText = className;

				XmlElement componentNameElement = doc.CreateElement("property");
				componentNameElement.SetAttribute("name", "ComponentName");
				componentNameElement.InnerText = componentName;


				XmlElement componentTypeElement = doc.CreateElement("property");
				componentTypeElement.SetAttribute("name", "ComponentType");
				componentTypeElement.InnerText = componentType;

				XmlElement componentLayerElement = doc.CreateElement("property");
				componentLayerElement.SetAttribute("name", "ComponentLayer");
				componentLayerElement.InnerText = componentLayer;

				XmlElement implementationNameElement = doc.CreateElement("property");
				implementationNameElement.SetAttribute("name", "ImplementationName");
				implementationNameElement.InnerText = implementationName;

				XmlElement nameSpaceElement = doc.CreateElement("property");
				nameSpaceElement.SetAttribute("name", "NameSpace");
				nameSpaceElement.InnerText = classNameSpace;


				// Joins the collected using names with commas in file order. For example, System
				// and System.Text become "System,System.Text".
				String usingsStr = "";
				foreach (string usingValue in usings)
				{
					if (!usingsStr.Equals(""))
					{
						usingsStr = usingsStr + ",";
					}
					usingsStr = usingsStr + usingValue;
				}
				XmlElement usingsElement = doc.CreateElement("property");
				usingsElement.SetAttribute("name", "Usings");
				usingsElement.InnerText = usingsStr;


				XmlElement componentMethodNamesElement = doc.CreateElement("property");
				componentMethodNamesElement.SetAttribute("name", "ComponentMethodNames");

				XmlElement componentMethodTypesElement = doc.CreateElement("property");
				componentMethodTypesElement.SetAttribute("name", "ComponentMethodTypes");


				XmlElement componentMethodNamesStringListElement = doc.CreateElement("stringList");
				XmlElement componentMethodTypesStringListElement = doc.CreateElement("stringList");

				// Walks the parallel lists by a shared index and writes only entries whose type is
				// "visible". Both output lists therefore stay aligned.
				int i = 0;
				foreach (string methodName in componentMethodNames)
				{
					string methodType = (string)componentMethodTypes[i++];
					if ("visible".Equals(methodType))
					{
						XmlElement componentMethodName = doc.CreateElement("string");
						XmlElement componentMethodType = doc.CreateElement("string");
						componentMethodName.InnerText = methodName;
						componentMethodType.InnerText = methodType;

						componentMethodNamesStringListElement.AppendChild(componentMethodName);
						componentMethodTypesStringListElement.AppendChild(componentMethodType);
					}
				}

				componentMethodNamesElement.AppendChild(componentMethodNamesStringListElement);
				componentMethodTypesElement.AppendChild(componentMethodTypesStringListElement);


				// stuff for BOMs
				XmlElement bomDomainsElement = doc.CreateElement("property");
				bomDomainsElement.SetAttribute("name", "BOMDomains");
				// Keeps each domain once, in first-seen order, joined by colons. For example,
				// domains A, B, A produce "A:B".
				String bomDomainsStr = "";
				ArrayList distinctBomDomainList = new ArrayList();
				foreach (string bomDomain in bomDomainList)
				{
					if (!distinctBomDomainList.Contains(bomDomain))
					{
						distinctBomDomainList.Add(bomDomain);
						if (!"".Equals(bomDomainsStr))
						{
							bomDomainsStr += ":";
						}
						bomDomainsStr += bomDomain;
					}
				}
				bomDomainsElement.InnerText = bomDomainsStr;

				XmlElement generatedDAOMethodsElement = doc.CreateElement("property");
				generatedDAOMethodsElement.SetAttribute("name", "GeneratedDAOMethods");
				XmlElement generatedDAOMethodsStringListElement = doc.CreateElement("stringList");



                // here we are going to go through the DAO Methods, find the DAO Classes in their bootstrap where they are, and actually
				// get teh method signatures so CodeSmith can generate it's implementation
				try
				{
					// A failed load leaves this null. That only becomes fatal once a DAO method
					// actually needs the assembly.
					Assembly primaryDAO = null;
					try
                    {
                        primaryDAO = Assembly.Load("BrariVan.Core.DAO");
					}
					catch (Exception)
					{
						// just means it was not present;
					}
					int index = 0;
					foreach (string daoMethod in daoMethodList)
					{
						Debug("methodStr = " + daoMethod);
                        string fullMethodSig = "";
						string securableOperations = (string)securableOperationsList[index];
						String generatedMethodName = (string)generatedMethodNameList[index];
						string bomDomainName = (string)bomDomainList[index++];

						// The part before the first dot is the DAO class and the part after it is
						// the method, with any parameter list attached. For example,
						// "OrderDAO.Find(Int32)" gives OrderDAO and "Find(Int32)".
						String[] daoMethodParts = daoMethod.Split(new char[] { '.' });
						String daoTypeName = "BrariVan.Core.DAO";
						// An empty domain puts the class directly under BrariVan.Core.DAO. Domain
						// "Orders" with class OrderDAO resolves to
						// BrariVan.Core.DAO.Orders.OrderDAO.
						if (!"".Equals(bomDomainName))
						{
							daoTypeName = daoTypeName + "."
								+ bomDomainName;
						}
						daoTypeName = daoTypeName + "." + daoMethodParts[0];
						if (primaryDAO == null)
                        {
							Error("** Could not load DAO assembly but DAO methods were specified!");
							System.Environment.Exit(1);
						}
						Type daoType = primaryDAO.GetType(daoTypeName);
						if (daoType == null)
						{
                            Error("** Could not load DAO Type: " + daoTypeName);
							System.Environment.Exit(1);
						}

						MethodInfo methodInfo = null;
						string daoMethodName = daoMethodParts[1];
						string daoMethodNameWithoutParms = daoMethod;

						// Without a parameter list, the method is looked up by name alone.
						// Reflection throws on overloaded names, and the catch below turns that
						// into an exit.
						if (daoMethodName.IndexOf('(') < 0)
						{
							Debug("No parms: " + daoMethodName);
							try
							{
								methodInfo = daoType.GetMethod(daoMethodParts[1]);

							}
							catch (Exception e)
							{
								Error("** Could not get MethodInfo with no parms for: " + daoMethod);
								Error(e.ToString());
								Error(e.Message);
								System.Environment.Exit(1);
							}
							fullMethodSig = daoMethod;
						}
						else
						{
							Debug("Must parse parms");
							// With a parameter list, the signature keeps only Class.Method without
							// the parentheses, and each candidate overload is matched by parameter
							// count. It is then matched by each ParameterType.Name in order, so
							// "Find(Int32,String)" picks Find(int, string).
							daoMethodNameWithoutParms = daoMethodName.Substring(0, daoMethodName.IndexOf('('));
							fullMethodSig = daoMethod.Substring(0, daoMethod.IndexOf('('));
							String parmStr = daoMethodName.Substring(
								daoMethodName.IndexOf('(')).Trim();
							String parmLine = parmStr.Trim(new char[] { '(', ')' });
							Debug("parms = " + parmLine);
							String[] parmsStr = parmLine.Split(new char[] { ',' });
							foreach (MethodInfo dmi in daoType.GetMethods())
							{
								Debug("\t\tmethod name = " + dmi.Name + " | " + dmi.GetParameters().Length);
								if (dmi.Name.Equals(daoMethodNameWithoutParms))
								{
									if (parmsStr.Length == dmi.GetParameters().Length)
									{
										int parmindex = 0;
										bool foundit = true;
										foreach (ParameterInfo pi in dmi.GetParameters())
										{
											Debug("\t\t\tparam type = " + pi.ParameterType.Name + " | " + parmsStr[parmindex]);
											if (!pi.ParameterType.Name.Equals(parmsStr[parmindex++]))
											{
												foundit = false;
												break;
											}
										}
										if (foundit)
										{
											Debug("Found method");
											methodInfo = dmi;
											break;
										}
									}
								}
							}
						}
						if (methodInfo == null)
						{
							Error("** Could not find DAO method for: " + daoMethod);
							System.Environment.Exit(1);
						}

						// Builds a declaration-style list such as "System.Int32 id, System.String
						// name". Nullable parameters are shortened by GetParamType.
						var paramString = string.Join(", ", methodInfo.GetParameters().Select(pi => GetParamType(pi.ParameterType.FullName) + " " + pi.Name));
                        // Void maps to the C# keyword. Every other return type keeps its full
                        // name.
                        var returnType = methodInfo.ReturnType.Name.Equals("Void") ? "void" : methodInfo.ReturnType.FullName;

                        XmlElement generatedDAOMethodString = doc.CreateElement("string");
						// The entry holds five colon-separated fields: return type, generated
						// name, parameter list, DAO signature, and securable operations. For
						// example: "System.Int32:FindOrder:System.Int32 id:OrderDAO.Find:NONE".
						generatedDAOMethodString.InnerText = string.Join(":",
                                returnType, generatedMethodName, paramString, fullMethodSig, securableOperations);

						generatedDAOMethodsStringListElement.AppendChild(generatedDAOMethodString);
                    }
                }
				catch (Exception e)
				{
					Error(e.Message + ":" + e.StackTrace);
					System.Environment.Exit(1);
				}

				generatedDAOMethodsElement.
					AppendChild(generatedDAOMethodsStringListElement);



				// The property order matches the starter document, with ClassName added at the
				// front.
				propertySetElement.AppendChild(classNameElement);
				propertySetElement.AppendChild(componentNameElement);
				propertySetElement.AppendChild(componentTypeElement);
				propertySetElement.AppendChild(componentLayerElement);
				propertySetElement.AppendChild(nameSpaceElement);
				propertySetElement.AppendChild(implementationNameElement);
				propertySetElement.AppendChild(usingsElement);
				propertySetElement.AppendChild(componentMethodNamesElement);
				propertySetElement.AppendChild(componentMethodTypesElement);
				propertySetElement.AppendChild(bomDomainsElement);
				propertySetElement.AppendChild(generatedDAOMethodsElement);

				codeSmithElement.AppendChild(propertySetElement);


			}
			catch (Exception ex)
			{
				Error(ex.ToString());
				if (ex.InnerException != null)
				Error(ex.InnerException.ToString());
				Error(ex.Message);
				Error(ex.StackTrace.ToString());
				Error(ex.Source.ToString());
				Environment.Exit(1);
			}
			return doc;
		}

        /// <summary>
        /// Turns a reflected Nullable full name into C# shorthand. For
        /// "System.Nullable`1[[System.Int32, mscorlib, ...]]" the text between "[[" and the first
        /// comma is System.Int32, which becomes "System.Int32?". Names that do not contain Nullable
        /// pass through unchanged.
        /// </summary>
        private string GetParamType(string param) 
        {
            int nullableIndex = param.IndexOf("Nullable");
            if (nullableIndex < 0) 
                return param;

            int typeStart = param.IndexOf("[[") + 2;
            int typeEnd = param.IndexOf(",");

            string ret = param.Substring(typeStart, typeEnd - typeStart) + "?";
            Debug("\tParsed nullable type: " + ret + " From: " + param);
            return ret;
        }

        private void Debug(string s) {
            if (_debug)
                Console.Error.WriteLine(s);
        }

		/// <summary>
		/// Error text always goes to standard error, whatever the debug flag says.
		/// </summary>
		private void Error(string s) {
            Console.Error.WriteLine("ERROR: " + s);
        }

		/// <summary>
		/// Loads the assembly from a file path and reflects over it.
		/// </summary>
		public XmlDocument GetComponentXMLDocument(string assemblyName)
		{
			Assembly assembly = Assembly.LoadFrom(assemblyName);
			return GetComponentXMLDocument(assembly);
		}


		/// <summary>
		/// Emits one propertySet per type that carries ComponentNameAttribute, so a single document
		/// can describe several components. Unlike the source-file scan, it writes no
		/// ComponentLayer, ImplementationName or Usings. It takes the method return type and
		/// parameter types from reflection, as full type names.
		/// </summary>
		public XmlDocument GetComponentXMLDocument(Assembly assembly)
		{
			XmlDocument doc = new System.Xml.XmlDocument();
			try
			{
				System.Xml.XmlElement codeSmithElement = doc.CreateElement("codeSmith");
				doc.AppendChild(codeSmithElement);

				Type[] types = assembly.GetTypes();
				foreach (Type type in types)
				{
					bool isAComponentType = false;
					// Placeholders that name the type are kept when an attribute is missing, so a
					// gap shows up in the generated output. NoComponentNameSpecifiedFor itself is
					// never emitted, because only types with a name attribute get written.
					String componentName = "NoComponentNameSpecifiedFor:" + type.Name;
					String componentType = "NoComponentTypeSpecifiedFor:" + type.Name;
					String nameSpace = "NoNameSpaceSpecified";
					foreach (Attribute attribute in type.GetCustomAttributes(true))
					{
						ComponentNameAttribute componentNameAttribute = attribute as ComponentNameAttribute;
						ComponentTypeAttribute componentTypeAttribute = attribute as ComponentTypeAttribute;
						if (componentNameAttribute != null)
						{
							componentName = componentNameAttribute.Name;
							isAComponentType = true;
							// The namespace is taken only from types that have the name attribute.
							// Other types keep the placeholder.
							nameSpace = type.Namespace;
						}
						if (componentTypeAttribute != null)
						{
							componentType = componentTypeAttribute.Type;
						}
					}
					if (isAComponentType)
					{
                        XmlElement propertySetElement = doc.CreateElement("propertySet");
						XmlElement classNameElement = doc.CreateElement("property");
						classNameElement.SetAttribute("name", "ClassName");
						classNameElement.InnerText = type.Name;

						XmlElement componentNameElement = doc.CreateElement("property");
						componentNameElement.SetAttribute("name", "ComponentName");
						componentNameElement.InnerText = componentName;

						XmlElement componentTypeElement = doc.CreateElement("property");
						componentTypeElement.SetAttribute("name", "ComponentType");
						componentTypeElement.InnerText = componentType;

						XmlElement nameSpaceElement = doc.CreateElement("property");
						nameSpaceElement.SetAttribute("name", "NameSpace");
						nameSpaceElement.InnerText = nameSpace;

						XmlElement componentMethodNamesElement = doc.CreateElement("property");
						componentMethodNamesElement.SetAttribute("name", "ComponentMethodNames");

						XmlElement componentMethodTypesElement = doc.CreateElement("property");
						componentMethodTypesElement.SetAttribute("name", "ComponentMethodTypes");


						XmlElement componentMethodNamesStringListElement = doc.CreateElement("stringList");
						XmlElement componentMethodTypesStringListElement = doc.CreateElement("stringList");


						// GetMethods returns public methods, including inherited ones. Only those
						// with a visible ComponentMethodType attribute are written, and one name
						// entry and one type entry are added together to keep the lists parallel.
						MethodInfo[] methodInfos = type.GetMethods();
						foreach (MethodInfo methodInfo in methodInfos)
						{
							foreach (Attribute attrib in methodInfo.GetCustomAttributes(true))
							{
								ComponentMethodTypeAttribute componentMethodType = attrib as ComponentMethodTypeAttribute;
								if (componentMethodType != null)
								{
									if ("visible".Equals(componentMethodType.ComponentMethodType))
									{
										XmlElement componentMethodName = doc.CreateElement("string");
										XmlElement componentMethodTypeElement = doc.CreateElement("string");

										string parms = "";
										ParameterInfo[] parameters = methodInfo.GetParameters();
										foreach (ParameterInfo parameter in parameters)
										{
											if (!"".Equals(parms))
											{
												parms += ",";
											}
											// Parameters marked as params arrays get the params
											// keyword so the generated signature keeps that
											// calling form. Parameters are joined with commas and
											// no spaces, for example "System.String a,params
											// System.Object[] b".
											if (Attribute.IsDefined(parameter, typeof(ParamArrayAttribute)))
											{
												parms += "params ";
											}

											parms = parms + parameter.ParameterType + " " + parameter.Name;
										}
										if ("".Equals(parms))
										{
											parms = "NONE";
										}

										componentMethodName.InnerText = methodInfo.ReturnType.ToString() + ":" + methodInfo.Name + ":"
											+ parms;
										componentMethodTypeElement.InnerText = componentMethodType.ComponentMethodType;

										componentMethodNamesStringListElement.AppendChild(componentMethodName);
										componentMethodTypesStringListElement.AppendChild(componentMethodTypeElement);
									}

								}
							}

						}
						componentMethodNamesElement.AppendChild(componentMethodNamesStringListElement);
						componentMethodTypesElement.AppendChild(componentMethodTypesStringListElement);

						propertySetElement.AppendChild(classNameElement);
						propertySetElement.AppendChild(componentNameElement);
						propertySetElement.AppendChild(componentTypeElement);
						propertySetElement.AppendChild(nameSpaceElement);
						propertySetElement.AppendChild(componentMethodNamesElement);
						propertySetElement.AppendChild(componentMethodTypesElement);

						codeSmithElement.AppendChild(propertySetElement);

					}
				}



			}
			catch (Exception ex)
			{
				// Logs the failure details to a fixed file, then rethrows to the caller.
				StreamWriter logger = new StreamWriter(@"c:\temp\CGH.err");
				logger.WriteLine(ex);
				logger.WriteLine(ex.InnerException);
				logger.WriteLine(ex.Message);
				logger.WriteLine(ex.StackTrace);
				logger.WriteLine(ex.Source);
				logger.Flush();
				logger.Close();
				throw ex;
			}
			return doc;

		}


		/// <summary>
		/// Each Generate wrapper pairs one configured template with a fixed output file name. For
		/// service "Order" this wrapper writes IOrderImpl.cs, and the ones below write
		/// OrderImpl.cs, OrderGen.cs, OrderFactory.cs, OrderInterfaceGen.cs and OrderException.cs.
		/// </summary>
		public void GenerateComponentIImplStub(string serviceName, string xmlFileName)
		{
			GenerateCode(xmlFileName, ComponentIImplStubTemplateName, "I" + serviceName + "Impl.cs", null);
		}


		public void GenerateComponentImplStub(string serviceName, string xmlFileName)
		{
			GenerateCode(xmlFileName, ComponentImplStubTemplateName, serviceName + "Impl.cs", null);
		}

		public void GenerateComponentFramework(string serviceName, string xmlFileName)
		{
			GenerateCode(xmlFileName, ComponentFrameworkTemplateName, serviceName + "Gen.cs", null);
		}

		public void GenerateComponentFactory(string serviceName, string xmlFileName)
		{
			GenerateCode(xmlFileName, ComponentFactoryTemplateName, serviceName + "Factory.cs", null);
		}

		public void GenerateComponentInterface(string serviceName, string xmlFileName)
		{
			GenerateCode(xmlFileName, ComponentInterfaceTemplateName, serviceName + "InterfaceGen.cs", null);
		}

        public void GenerateComponentException(string serviceName, string xmlFileName)
        {
            GenerateCode(xmlFileName, ComponentExceptionTemplateName, serviceName + "Exception.cs", null);
        }


		/// <summary>
		/// Passing null as the last argument makes the executable location fall back to the
		/// configured prefix.
		/// </summary>
		public String GenerateCode(String xmlFileName, String templateName, String outputName, String tempFileLocation)
		{
			return GenerateCode(xmlFileName, templateName, outputName, tempFileLocation, null);
		}

		/// <summary>
		/// Runs the generator with the XML property file, the template and the output path as
		/// quoted arguments, then waits for it to exit. Standard output is not redirected, so the
		/// returned string stays empty.
		/// </summary>
		public String GenerateCode(String xmlFileName, String templateName, String outputName, String tempFileLocation, String codeSmithLocation)
		{
			string stdOut = "";
			string useOutputName = outputName;

			// Without a temp location, the output name is used as given, relative to the current
			// directory.
			if (tempFileLocation != null)
			{
				useOutputName = Path.Combine(tempFileLocation, outputName);
			}

			Console.WriteLine("-Generating " + useOutputName + " from " +
				templateName);

			try
			{

				String csLoc = CodesmithExecutable;
                // An explicit location is joined with Path.Combine. The fallback is concatenated
                // directly, which is why the configured prefix needs a trailing separator.
                if (codeSmithLocation != null)
                {
                    csLoc = Path.Combine(codeSmithLocation, CodesmithExecutable);
                }
                else
                {
                    csLoc = RelativeCodeSmithLocation + CodesmithExecutable; 
                }

				ProcessStartInfo startInfo = new ProcessStartInfo(csLoc);

				startInfo.RedirectStandardError = true;
				startInfo.UseShellExecute = false;

				startInfo.Arguments =
						"/p:\"" +
						xmlFileName + "\" /t:\"" +
						templateName + "\" /out:\"" +
						useOutputName + "\" /nologo";

				Console.WriteLine("DEBUG: " + csLoc + " " + startInfo.Arguments);
				Process process = Process.Start(startInfo);

				// ReadToEnd returns only once the child closes its error stream. Draining it
				// before waiting keeps the child from stalling on a full pipe.
				StringReader errorReader = new StringReader(process.StandardError.ReadToEnd());
				do
				{
				} while (!process.HasExited);

				DirectoryInfo errorDirectory = new DirectoryInfo(@"c:\temp");

				// Error text is saved only when there is some and the directory exists, and each
				// run overwrites the previous file.
				if (errorReader.Peek() != -1 && errorDirectory.Exists)
				{
					StreamWriter writer = new StreamWriter(@"c:\temp\GenerateCode.err");
					while (errorReader.Peek() != -1)
					{
						writer.WriteLine(errorReader.ReadLine());
					}
					writer.Close();
				}
			}

			catch (Exception e)
			{
				throw (e);
			}
			return stdOut;
		}

		/// <summary>
		/// Delegates XML creation to a separate executable, passing the assembly path and output
		/// file as two quoted arguments. It blocks until that process exits.
		/// </summary>
		public void CreateComponentXmlFile(String assemblyLocation,
			String xmlFileName)
		{
			Console.WriteLine("-Generating " + xmlFileName + " from " +
				assemblyLocation);

			try
			{
				ProcessStartInfo startInfo = new ProcessStartInfo(CreateServiceXmlFileExecutable);
				startInfo.Arguments = "\"" +
						assemblyLocation + "\" \"" +
						xmlFileName + "\"";
				startInfo.WindowStyle = ProcessWindowStyle.Hidden;
				Process process = Process.Start(startInfo);

				do
				{
				} while (!process.HasExited);


			}
			catch (Exception e)
			{
				throw (e);
			}
		}

		public String GetComponentType(XmlDocument doc)
		{
			return GetRootProperty(doc, "ComponentType");
		}

		public String GetNameSpace(XmlDocument doc)
		{
			return GetRootProperty(doc, "NameSpace");
		}

		public String GetComponentLayer(XmlDocument doc)
		{
			return GetRootProperty(doc, "ComponentLayer");
		}

		/// <summary>
		/// Searches every propertySet under the root for a property whose name attribute matches.
		/// The break only exits the attribute loop, so a later matching property replaces an
		/// earlier one, and with several components the last one wins. It returns NONE when nothing
		/// matches.
		/// </summary>
		public String GetRootProperty(XmlDocument doc, string propertyName)
		{

			String retVal = "NONE";
			XmlElement root = doc.DocumentElement;

			XmlNodeList kids = root.ChildNodes;
			foreach (XmlNode node in kids)
			{
				if ("propertySet".Equals(node.Name))
				{
					XmlNodeList attNodes = node.ChildNodes;

					foreach (XmlNode attNode in attNodes)
					{
						if ("property".Equals(attNode.Name))
						{
							XmlAttributeCollection atts = attNode.Attributes;

							foreach (XmlAttribute att in atts)
							{
								if ("name".Equals(att.Name) && propertyName.Equals(att.Value))
								{
									retVal = attNode.InnerText;
									break;
								}
							}
						}
					}
				}
			}
			return (retVal);
		}

		/// <summary>
		/// Writes ComponentName + "WebService.asmx" to the current directory with one directive
		/// line. For component Orders in namespace A.B, the class named in it is
		/// A.B.OrdersWebService.
		/// </summary>
		public void CreateASMXFile(string componentName, string namespaceName)
		{
			StreamWriter writer = new StreamWriter(componentName + "WebService.asmx");
			writer.WriteLine("<%@ WebService Class=\"" + namespaceName +
				"." + componentName + "WebService\" %>");
			writer.Flush();
			writer.Close();
		}
	}
}
