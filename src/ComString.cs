/*
 * Orders port names by the number after their first three characters when they contain "COM";
 * names without it count as zero.
 */
using System;

using System.Collections.Generic;




internal class ComString : IComparer<string>
{

	public virtual int Compare(string str1, string str2)
	{

		int nNum1 = 0;
		int nNum2 = 0;

		if (str1.Contains("COM")) {
			nNum1 = System.Convert.ToInt32(str1.Substring(3), 10);
		}
		if (str2.Contains("COM")) {

			nNum2 = System.Convert.ToInt32(str2.Substring(3), 10);
		}

		return nNum1 - nNum2;


	}
}
