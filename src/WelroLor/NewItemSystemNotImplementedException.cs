/*
 * A distinct NotImplementedException subtype that callers can catch separately.
 */
using System;

namespace WelroLor
{
    public class NewItemSystemNotImplementedException : NotImplementedException
    {
        public NewItemSystemNotImplementedException()
            : base()
        {
        }
    }
}
