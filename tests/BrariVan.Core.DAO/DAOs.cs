/*
 * Minimal DAO classes whose signatures the generator resolves from DAOMethod attributes in the
 * tests; their bodies do nothing.
 */
namespace BrariVan.Core.DAO.Customer
{
	public class CustomerDAO
	{
		public string GetName(int id, string region)
		{
			return null;
		}

		public string Find(int? id)
		{
			return null;
		}
	}
}

namespace BrariVan.Core.DAO.Order
{
	public class OrderDAO
	{
		public void Purge()
		{
		}
	}
}
