using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Valdero
{
    public class AdoParameterCollection : List<AdoParameter>
    {
        /// <summary>
        ///  returns a AdoParameter instance based on name
        /// </summary>
        /// <param name="parameterName">case-insensitive name of the parameter to search for</param>
        /// <returns>
        ///  AdoParameter of interest
        /// </returns> 
        public AdoParameter this[string parameterName]
        {
            get
            {
                for (int i = Count, p = 0; p < i; p++)
                {
                    AdoParameter item = this[p];
                    if (string.Compare(item.Name, parameterName, true) == 0)
                    {
                        return item;
                    }
                }
                throw new Exception("Parameter not found!");
            }
        }
    }
}
