/*
 * Maps a DAO method within a BOM domain to the name of a method to generate, optionally with a
 * string of securable operations. Since AllowMultiple is true, one element can carry several such
 * mappings, and Inherited lets lookups that include inheritance find them on derived classes and
 * overrides.
 */
using System;
using System.Xml.Serialization;
namespace BrariVan.Utility.CodeGeneration
{
	[XmlType(Namespace = "http://tempuri.org/")]
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	[Serializable]
	public class DAOMethodAttribute : Attribute
	{
		#region Constructor

		public DAOMethodAttribute(string bomDomain, string daoMethodName, string generatedMethodName)
		{
			_bomDomain = bomDomain;
			_daoMethodName = daoMethodName;
			_generatedMethodName = generatedMethodName;
		}

		/// <summary>
		/// Sets the same three values as the shorter constructor plus the securable operations
		/// string; with the shorter constructor that field stays null.
		/// </summary>
		public DAOMethodAttribute(string bomDomain, string daoMethodName, string generatedMethodName, string securableOperations)
		{
			_bomDomain = bomDomain;
			_daoMethodName = daoMethodName;
			_generatedMethodName = generatedMethodName;
			_securableOperations = securableOperations;
		}

		#endregion

		#region Attributes

		protected string _bomDomain;
		protected string _daoMethodName;
		protected string _generatedMethodName;
		protected string _securableOperations;

		#endregion

		#region Properties

		public string BOMDomain
		{
			set { _bomDomain = value; }
			get { return _bomDomain; }
		}

		public string DAOMethodName
		{
			set { _daoMethodName = value; }
			get { return _daoMethodName; }
		}

		public string GeneratedMethodName
		{
			set { _generatedMethodName = value; }
			get { return _generatedMethodName; }
		}

		public string SecurableOperations
		{
			set { _securableOperations = value; }
			get { return _securableOperations; }
		}

		#endregion
	}
}
