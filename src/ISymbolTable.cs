/*
 * Declares a symbol table keyed by name that also resolves fields, reports the target
 * architecture, dumps its contents and reads string or integer values by symbol name. The assembly
 * attribute opens internals to Norlania.Tests.
 */
using System.Collections;
using System.Collections.Generic;
using Coff;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Norlania.Tests")]

public interface ISymbolTable : IDictionary<string, Symbol.Symbol>
{
	Symbol.Field GetSymbolField(string sfname, bool exp_ptrs = false);
	IMachineArch GetArch();
	string Dump(bool show_data);
	string GetString(string sym_name);
	uint GetUShort(string sym_name);
	uint GetUInt(string sym_name);
}
