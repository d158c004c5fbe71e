/*
 * xUnit tests for the code generation helper. They build component XML from a fresh component,
 * from source text written to the temp folder and from this test assembly, then check the stored
 * properties. They also run the template generators, the example program and the .asmx writer
 * against files in the working directory. Tests reuse fixed file names, so each first deletes the
 * outputs it expects, which keeps stale files from passing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using BrariVan.Utility.CodeGeneration;
using BrariVan.Utility.CodeGeneration.Example;
using Xunit;

namespace BrariVan.Utility.Tests
{
	/// <summary>
	/// The only class in this file marked with ComponentName: Place and Close are visible, Cancel
	/// is hidden and Audit is unmarked, so the assembly test expects one component with just the
	/// first two methods.
	/// </summary>
	[ComponentName("Order")]
	[ComponentType("Service")]
	public class OrderComponent
	{
		[ComponentMethodType("visible")]
		public string Place(int quantity, params string[] items)
		{
			return null;
		}

		[ComponentMethodType("hidden")]
		public void Cancel()
		{
		}

		public void Audit()
		{
		}

		[ComponentMethodType("visible")]
		public void Close()
		{
		}
	}

	public class CodeGenerationHelperTests
	{
		#region Helpers

		private CodeGenerationHelper helper = CodeGenerationHelper.instance();

		/// <summary>
		/// xUnit builds a new instance for each test, so the working directory is reset before
		/// every test and relative names such as Customer.xml, Templates/ and Sample/ resolve in
		/// the test output folder.
		/// </summary>
		public CodeGenerationHelperTests()
		{
			// The helper's programs, templates and outputs are all found in the working directory.
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
		}

		/// <summary>
		/// Collects every string of the named stringList property, sorts them and joins them with
		/// |, so assertions don't depend on the helper's order; for example, GetName then Count
		/// comes out as int:Count:NONE|string:GetName:int id, string region.
		/// </summary>
		private static string Strings(XmlDocument doc, string propertyName)
		{
			return string.Join("|", doc.SelectNodes("//property[@name='" + propertyName + "']/stringList/string")
				.Cast<XmlNode>().Select(node => node.InnerText).OrderBy(text => text));
		}

		/// <summary>
		/// Writes the source under the given name in the temp folder, replacing any earlier file,
		/// and returns the full path.
		/// </summary>
		private static string WriteSource(string name, string source)
		{
			string sourceFile = Path.Combine(Path.GetTempPath(), name);
			File.WriteAllText(sourceFile, source);
			return sourceFile;
		}

		#endregion

		[Fact]
		public void InitialComponentDocumentHoldsTheNewComponent()
		{
			// A fresh component holds one placeholder method, System.String:HelloWorld:NONE, and
			// NONE as its class name.
			XmlDocument doc = helper.GetInitialComponentXMLDocument("Customer", "Service", "Business", "CustomerImpl", "BrariVan.Business.Customer");

			Assert.Equal("Service", helper.GetComponentType(doc));
			Assert.Equal("BrariVan.Business.Customer", helper.GetNameSpace(doc));
			Assert.Equal("Business", helper.GetComponentLayer(doc));
			Assert.Equal("CustomerImpl", helper.GetRootProperty(doc, "ImplementationName"));
			Assert.Equal("System.String:HelloWorld:NONE", Strings(doc, "ComponentMethodNames"));
			Assert.Equal("NONE", helper.GetRootProperty(doc, "ClassName"));
		}

		[Fact]
		public void SourceFileDescribesTheComponentAndResolvesItsDAOMethods()
		{
			string sourceFile = WriteSource("CustomerComponent.cs", @"using System;
using BrariVan.Utility.CodeGeneration;

namespace BrariVan.Business.Customer
{
	[ComponentName(""Customer"")]
	[ComponentType(""Service"")]
	[DAOMethod(""Customer"", ""CustomerDAO.GetName(Int32, String)"", ""GetCustomerName"")]
	[DAOMethod(""Customer"", ""CustomerDAO.Find(Nullable`1)"", ""FindCustomer"", ""Read"")]
	[DAOMethod(""Order"", ""OrderDAO.Purge"", ""PurgeOrders"")]
	public abstract partial class CustomerComponent
	{
		[ComponentMethodType(""visible"")]
		public abstract string GetName(int id, string region);
		[ComponentMethodType(""hidden"")]
		public abstract void Reset();
		[ComponentMethodType(""hidden"")]
		public virtual void Log() { }
		[ComponentMethodType(""visible"")]
		public abstract int Count();
		public abstract void Audit();
	}
}
");
			// Only the two visible methods are expected, with parameter text as written in the
			// source (int, string) and NONE for an empty list; ImplementationName is NONE when
			// none is passed, and usings are comma-joined in source order.
			XmlDocument doc = helper.GetComponentXMLDocumentFromSourceFile(sourceFile);

			Assert.Equal("CustomerComponent", helper.GetRootProperty(doc, "ClassName"));
			Assert.Equal("Customer", helper.GetRootProperty(doc, "ComponentName"));
			Assert.Equal("Service", helper.GetComponentType(doc));
			Assert.Equal("Business", helper.GetComponentLayer(doc));
			Assert.Equal("BrariVan.Business.Customer", helper.GetNameSpace(doc));
			Assert.Equal("NONE", helper.GetRootProperty(doc, "ImplementationName"));
			Assert.Equal("System,BrariVan.Utility.CodeGeneration", helper.GetRootProperty(doc, "Usings"));
			Assert.Equal("int:Count:NONE|string:GetName:int id, string region", Strings(doc, "ComponentMethodNames"));
			Assert.Equal("visible|visible", Strings(doc, "ComponentMethodTypes"));
			// Each DAO domain appears once, in order, joined by colons: Customer, Customer, Order
			// gives Customer:Order.
			Assert.Equal("Customer:Order", helper.GetRootProperty(doc, "BOMDomains"));
			// DAO methods resolve against the classes under BrariVan.Core.DAO, giving CLR type
			// names (System.Int32? for Nullable`1), the DAO's own parameter names, and the fourth
			// attribute argument or NONE; a parameterless method leaves an empty field, not NONE.
			Assert.Equal("System.String:FindCustomer:System.Int32? id:CustomerDAO.Find:Read"
				+ "|System.String:GetCustomerName:System.Int32 id, System.String region:CustomerDAO.GetName:NONE"
				+ "|void:PurgeOrders::OrderDAO.Purge:NONE", Strings(doc, "GeneratedDAOMethods"));
		}

		[Fact]
		public void SourceFileGivesTheCoreLayerAndNothingForAnUnmarkedClass()
		{
			string coreSource = WriteSource("AuditComponent.cs", @"namespace BrariVan.Core.Audit
{
	[ComponentName(""Audit"")]
	[ComponentType(""Service"")]
	public abstract partial class AuditComponent
	{
	}
}
");
			// The layer is expected to follow the namespace's second segment, Core here against
			// Business above, and a passed implementation name replaces NONE.
			XmlDocument doc = helper.GetComponentXMLDocumentFromSourceFile(coreSource, "AuditImpl");
			Assert.Equal("Core", helper.GetComponentLayer(doc));
			Assert.Equal("AuditImpl", helper.GetRootProperty(doc, "ImplementationName"));

			string unmarkedSource = WriteSource("Unmarked.cs", @"namespace BrariVan.Core.Audit
{
	[ComponentType(""Service"")]
	public abstract partial class Unmarked
	{
	}
}
");
			// Without ComponentName the class isn't a component, and the result is a document with
			// no root element, which is the case GenerateComponent checks for.
			Assert.Null(helper.GetComponentXMLDocumentFromSourceFile(unmarkedSource).DocumentElement);
		}

		[Fact]
		public void AssemblyDescribesItsComponentsWithTheirVisibleMethods()
		{
			// From the compiled assembly, types use CLR names (System.Void) and parameters are
			// joined by a comma without a space, unlike the source-file form.
			XmlDocument doc = helper.GetComponentXMLDocument(typeof(OrderComponent).Assembly.Location);

			Assert.Single(doc.DocumentElement.ChildNodes);
			Assert.Equal("OrderComponent", helper.GetRootProperty(doc, "ClassName"));
			Assert.Equal("Order", helper.GetRootProperty(doc, "ComponentName"));
			Assert.Equal("Service", helper.GetComponentType(doc));
			Assert.Equal("BrariVan.Utility.Tests", helper.GetNameSpace(doc));
			Assert.Equal("System.String:Place:System.Int32 quantity,params System.String[] items|System.Void:Close:NONE",
				Strings(doc, "ComponentMethodNames"));
			Assert.Equal("visible|visible", Strings(doc, "ComponentMethodTypes"));
		}

		[Fact]
		public void CreateComponentXmlFileWritesTheAssemblysDescription()
		{
			string xmlFileName = Path.Combine(Path.GetTempPath(), "OrderComponent.xml");
			// Deleting first ensures the load below reads a file this call wrote.
			File.Delete(xmlFileName);

			helper.CreateComponentXmlFile(typeof(OrderComponent).Assembly.Location, xmlFileName);

			XmlDocument doc = new XmlDocument();
			doc.Load(xmlFileName);
			Assert.Equal("Order", helper.GetRootProperty(doc, "ComponentName"));
			Assert.Equal("System.String:Place:System.Int32 quantity,params System.String[] items|System.Void:Close:NONE",
				Strings(doc, "ComponentMethodNames"));
		}

		[Fact]
		public void GenerateComponentCallsWriteTheComponentsFiles()
		{
			// Customer.xml goes into the working directory, where each Generate call reads it by
			// name.
			helper.GetInitialComponentXMLDocument("Customer", "Service", "Business", "NONE", "BrariVan.Business.Customer").Save("Customer.xml");
			Dictionary<string, string> declarations = new Dictionary<string, string>
			{
				{ "CustomerInterfaceGen.cs", "public interface ICustomer" },
				{ "CustomerGen.cs", "public abstract partial class Customer" },
				{ "CustomerFactory.cs", "public class CustomerFactory" },
				{ "CustomerImpl.cs", "public class CustomerImpl" },
				{ "ICustomerImpl.cs", "public interface ICustomerImpl" },
				{ "CustomerException.cs", "public class CustomerException : Exception" },
			};
			// Removing old outputs keeps files from earlier runs from satisfying the checks.
			foreach (string output in declarations.Keys)
			{
				File.Delete(output);
			}

			helper.GenerateComponentInterface("Customer", "Customer.xml");
			helper.GenerateComponentFramework("Customer", "Customer.xml");
			helper.GenerateComponentFactory("Customer", "Customer.xml");
			helper.GenerateComponentImplStub("Customer", "Customer.xml");
			helper.GenerateComponentIImplStub("Customer", "Customer.xml");
			helper.GenerateComponentException("Customer", "Customer.xml");

			// Each file must carry the namespace from the XML and the declaration matching its
			// file name.
			foreach (KeyValuePair<string, string> declaration in declarations)
			{
				string code = File.ReadAllText(declaration.Key);
				Assert.Contains("namespace BrariVan.Business.Customer", code);
				Assert.Contains(declaration.Value, code);
			}
		}

		[Fact]
		public void GenerateCodeWritesIntoTheTempFileLocation()
		{
			helper.GetInitialComponentXMLDocument("Invoice", "Service", "Business", "NONE", "BrariVan.Business.Invoice").Save("Invoice.xml");
			// The folder name contains a space, so the call also runs with such a path.
			string tempFileLocation = Path.Combine(Path.GetTempPath(), "BrariVan Generated");
			Directory.CreateDirectory(tempFileLocation);
			File.Delete(Path.Combine(tempFileLocation, "InvoiceFactory.cs"));

			// The last argument is the folder holding the generator program; output lands in the
			// location given before it.
			helper.GenerateCode("Invoice.xml", "Templates/ComponentFactory.cst", "InvoiceFactory.cs", tempFileLocation, AppDomain.CurrentDomain.BaseDirectory);

			Assert.Contains("public class InvoiceFactory", File.ReadAllText(Path.Combine(tempFileLocation, "InvoiceFactory.cs")));
		}

		[Fact]
		public void GenerateCodeReadsAllOfTheGeneratorsErrors()
		{
			string codeSmithLocation = Path.Combine(Path.GetTempPath(), "NoisyCodeSmith");
			Directory.CreateDirectory(codeSmithLocation);
			string generator = Path.Combine(codeSmithLocation, "CodeSmithConsole.exe");
			// A shell script under the generator's name writes 20000 lines, about 120000 bytes, to
			// standard error, more than a typical 64 KiB pipe buffer holds, so it blocks unless
			// the caller keeps reading that stream.
			File.WriteAllText(generator, "#!/bin/sh\nyes error | head -n 20000 >&2\n");
			// Marking the script executable, like its shebang, means the test needs a Unix-like
			// system with sh, yes, head and chmod.
			Process.Start("chmod", "+x \"" + generator + "\"").WaitForExit();

			// Running on a task makes a hang show as a failed 30-second wait rather than a stuck
			// test run.
			Task generation = Task.Run(() => helper.GenerateCode("Invoice.xml", "Templates/ComponentFactory.cst", "InvoiceFactory.cs", null, codeSmithLocation));

			Assert.True(generation.Wait(TimeSpan.FromSeconds(30)));
		}

		[Fact]
		public void ExampleGeneratesAComponentFromItsSource()
		{
			string[] outputs = { "Account.xml", "AccountInterfaceGen.cs", "AccountGen.cs", "AccountFactory.cs", "AccountImpl.cs", "IAccountImpl.cs", "AccountException.cs", "AccountWebService.asmx" };
			foreach (string output in outputs)
			{
				File.Delete(output);
			}

			// The sample must sit under Sample/ in the working directory; the run should write the
			// XML, six code files and the .asmx, each naming the Account namespace.
			Assert.Equal(0, GenerateComponent.Main(new string[] { "Sample/AccountComponent.cs" }));

			Assert.All(outputs, output => Assert.Contains("BrariVan.Business.Account", File.ReadAllText(output)));
			// A template file has no ComponentName attribute, so Main takes the empty-document
			// path and returns 1.
			Assert.Equal(1, GenerateComponent.Main(new string[] { "Templates/ComponentFactory.cst" }));
		}

		[Fact]
		public void CreateASMXFileWritesTheWebServiceLine()
		{
			helper.CreateASMXFile("Customer", "BrariVan.Business.Customer");

			// The .asmx holds one WebService directive whose class joins the namespace, the
			// component name and WebService.
			Assert.Equal("<%@ WebService Class=\"BrariVan.Business.Customer.CustomerWebService\" %>", File.ReadAllText("CustomerWebService.asmx").Trim());
		}
	}
}
