/*
 * A plain holder of four public string fields; Addinfo starts as empty text, while the others
 * start as null.
 */
using System;

namespace Galtetec.Core.ViewModels
{
    public class StartIntent
    {        
        public String Self;
        public String EventType;
        public String Id;
        public String Addinfo = "";
    }
}
