/*
 * Tests whether the text after the first @ equals a listed domain, ignoring case. A name without @
 * returns false, and a null name throws from Split.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace GarreNex
{
    public class PreserveDomainAccount
    {
		private static readonly List<string> DList = new List<string> { "finance-ministry.example", "cloud-tenant.example", "builder.example", "builder-group.example", "builder-europe.example" };

		public static bool isPreservedDomainAccount(string Username)
		{
			var words = Username.Split('@');
			return words.Count() > 1 && DList.Any(d => d.ToLower() == words[1].ToLower());
		}
    }
}
