/*
 * Holds one failure's user text, exception text, time, location and call stack as a data
 * interface.
 */
using System;

namespace ALDATO.Data
{
    public class Error : DataIntfBase, IError
    {
        public string TextUser { get; set; }
        public string TextExceptions { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Location { get; set; }
        public string Callstack { get; set; }
    }
}
