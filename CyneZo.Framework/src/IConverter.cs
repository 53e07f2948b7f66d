/*
 * Declares a conversion of one object into another, both typed as object.
 */
using System;

namespace CyneZo.Framework
{
    public interface IConverter
    {
	    object Convert(object obj);
    }
}
