// The host's part: makes the stand-in working context and project, loads the project's DLCs by
// class name and calls the library with the user's input. One command per area.
using System;

namespace Example
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : string.Empty;
            switch (command)
            {
                case "requests": return RequestsCommand.Run(args);
                case "grid": return GridCommand.Run(args);
                case "certificate": return CertificateCommand.Run(args);
                case "validate": return ValidateCommand.Run(args);
                default:
                    Console.Error.WriteLine("usage: Example.exe <command> ...  (see README.md)");
                    return 2;
            }
        }
    }
}
