// Loads a CCI XML file, prints a summary, packs it into a password-protected .cci container
// beside the file, reads that back with the password and prints the summary again.
using System;
using System.IO;
using CCIParser;

if (args.Length != 2)
{
    Console.WriteLine("usage: CCIExample <cci.xml> <password>");
    return 1;
}

CCI cci = CCI.LoadFromXmlFile(args[0]);
PrintSummary("XML", cci);

string containerPath = Path.ChangeExtension(args[0], ".cci");
using (FileStream stream = File.Create(containerPath))
{
    cci.SaveToCCIStream(stream, args[1]);
}

using (FileStream stream = File.OpenRead(containerPath))
{
    PrintSummary(containerPath, CCI.LoadFromCCIStream(stream, args[1]));
}
return 0;

static void PrintSummary(string source, CCI cci)
{
    Console.WriteLine("From " + source + ":");
    Console.WriteLine("  chip type:              " + cci.Type);
    Console.WriteLine("  sectors:                " + cci.Sectors.Count);
    Console.WriteLine("  applications:           " + cci.Applications.Count);
    Console.WriteLine("  has write instructions: " + cci.HasWriteInstructions());
    Console.WriteLine("  has read instructions:  " + cci.HasReadInstructions());
    foreach (string error in cci.Errors())
    {
        Console.WriteLine("  error: " + error);
    }
}
