/*
 * Maps path prefixes to group data, returning the first entry whose key begins a parameter's
 * formatted path.
 */
using System;
using System.Collections.Generic;

public class ParamGroupDict : Dictionary<string, ParamGroupData>
{
    public ParamGroupData FindLockData(ParamDesc pd)
    {
        string t_path = pd.FormatPath(false);
        foreach (var lock_path in Keys)
        {            
            // When several keys match, dictionary enumeration order picks the winner; an empty key
            // matches any path.
            if (t_path.StartsWith(lock_path))
                return this[lock_path];
        }
        return null;
    }

}
