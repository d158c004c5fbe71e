/*
 * Tags a code element with a component type string; the constructor stores it and the Type
 * property reads or overwrites it, with no validation.
 */
using System;
using System.Xml.Serialization;
namespace BrariVan.Utility.CodeGeneration
{
	[XmlType(Namespace = "http://tempuri.org/")]
	[Serializable]
	public class ComponentTypeAttribute : Attribute
	{
		#region Constructor

		public ComponentTypeAttribute(string type)
		{
			_type = type;
		}

		#endregion

		#region Attributes

		protected string _type;

		#endregion

		#region Properties

		public string Type
		{
			set { _type = value; }
			get { return _type; }
		}

		#endregion
	}
}
