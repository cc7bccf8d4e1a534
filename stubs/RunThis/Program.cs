// Stand-in for RunThis.exe, the main program that the updater starts when it is done: it only says that it started.
using System;

namespace RunThis
{
    static class Program
    {
        static void Main()
        {
            Console.WriteLine("RunThis.exe started");
        }
    }
}
