using System;
using System.Windows.Forms;

/// <summary>
/// Event used to insert string
/// </summary>  
public delegate void StringInsertedEventHandler(object sender, String str);
