// Stand-in for LSharpAssemblyDatabase, the program that the updater starts on Close: it says that it started, and in which folder.
using System;

namespace LSharpAssemblyDatabase
{
    class Program
    {
        static void Main()
        {
            Console.WriteLine("LSharpAssemblyDatabase started in " + Environment.CurrentDirectory);
        }
    }
}
