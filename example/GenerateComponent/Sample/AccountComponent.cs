/*
 * Sample input for the example program: a Service component named Account with one visible method.
 */
using System;
using BrariVan.Utility.CodeGeneration;

namespace BrariVan.Business.Account
{
	[ComponentName("Account")]
	[ComponentType("Service")]
	public abstract partial class AccountComponent
	{
		[ComponentMethodType("visible")]
		public abstract decimal GetBalance(int accountId);
	}
}
