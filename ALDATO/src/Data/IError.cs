using System;
using System.Collections.Generic;

namespace ALDATO.Data
{
    /// <summary>
    /// Error entry attached to a media item.
    /// </summary>
    public interface IError : IDataIntfBase
    {
        String TextUser { get; set; }
        String TextExceptions { get; set; }
        DateTime TimeStamp { get; set; }
        String Location { get; set; }
        String Callstack { get; set; } // Call Stack Should look Like this: "Item1 Text\r\nItem2 Text\r\nItem3 Text"
    }
}
