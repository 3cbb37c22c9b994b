/*
 * Holds a file's name, full name, size and date as settable properties.
 */
using System;

namespace Optimum.Dba;

public class File
{
    public string Name { get; set; }
    public string FullName { get; set; }
    public long Size { get; set; }
    public DateTime Date { get; set; } 
}
