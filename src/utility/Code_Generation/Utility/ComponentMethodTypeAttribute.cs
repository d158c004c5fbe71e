/*
 * Tags a code element with a single component method type string, given to the constructor and
 * readable or replaceable through the property.
 */
using System;
using System.Xml.Serialization;
namespace BrariVan.Utility.CodeGeneration
{
	[XmlType(Namespace = "http://tempuri.org/")]
	[Serializable]
	public class ComponentMethodTypeAttribute : Attribute
	{
		#region Constructor

		public ComponentMethodTypeAttribute(string componentMethodType)
		{
			_componentMethodType = componentMethodType;
		}

		#endregion

		#region Attributes

		/// <summary>
		/// No null check is made, so null is stored as given.
		/// </summary>
		protected string _componentMethodType;

		#endregion

		#region Properties

		public string ComponentMethodType
		{
			set { _componentMethodType = value; }
			get { return _componentMethodType; }
		}

		#endregion
	}
}
