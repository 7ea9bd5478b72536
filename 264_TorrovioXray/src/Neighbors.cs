/*
 * Names a dictionary mapping any object key to a list of objects.
 */
using System.Collections.Generic;

namespace Torrovio.Xray
{
    public class Neighbors : Dictionary<object, List<object>>
    {
        #region Constructors

        public Neighbors()
        {
        } 

        #endregion
    }
}
