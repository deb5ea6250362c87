using System;
using Valnenix.Controls;

namespace Valnenix.PowerControls.Types.SharePoint
{ 
    /// <summary>
    /// A class that provides formatting for SolTable Ctrl and shared by all derivatives of SharePointList.
    /// </summary>
    public class SharePointListFormatProvider : ICellFormatProvider
    {
		public SharePointListFormatProvider()
		{

		}
		/// <summary>
		/// A method that checks whether the object param is one of the supported data types and applies the associated formatting. 
		/// </summary>
		/// <param name="data">An object of type to be formatted.</param>
		/// <returns> A string of the data type to be displayed.</returns>
		/// <remarks>Unsupported data types used default ToString().</remarks>
		public string GetFormattedValue(object data)
        {
			string FormattedString = null;

			//if +300 char, we'll want to truncate.
			if (data != null)
			{
				if (data is DateTime)
				{
					DateTime myDate = (DateTime)data;
					myDate = myDate.ToLocalTime();
					FormattedString = myDate.ToString();
				}
				else if (data is byte[])
				{
					string temp = BitConverter.ToString((byte[])data);
					temp = string.Format("0x{0}", temp.Replace("-", ""));
					FormattedString = temp;
				}
				else
				{
					string temp = data.ToString();
					if (temp.Length > 300)
					{
						FormattedString = temp.Substring(0, 300);
					}
					else
					{
						FormattedString = temp;
					}
				}
			}

			return FormattedString;
		}
	}
}
