/*
 * Tags a code element with a component name string, stored by the constructor and exposed through
 * a read-write property; without AttributeUsage, each target takes at most one.
 */
using System;
using System.Xml.Serialization;
namespace BrariVan.Utility.CodeGeneration
{
	[XmlType(Namespace = "http://tempuri.org/")]
	[Serializable]
	public class ComponentNameAttribute : Attribute
	{
		#region Constructor

		public ComponentNameAttribute(string name)
		{
			_name = name;
		}

		#endregion

		#region Attributes

		protected string _name;

		#endregion

		#region Properties

		public string Name
		{
			set { _name = value; }
			get { return _name; }
		}

		#endregion
	}
}
