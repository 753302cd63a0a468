/*
 * Exception the COFF loader throws when a file's header, sections or string table cannot be
 * loaded.
 */
using System;

namespace Coff
{
  class CoffLoadException : Exception
  {
    public CoffLoadException():base(){}
    public CoffLoadException(string s):base(s)
    {
    }
  }

}
