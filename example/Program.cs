using System;
using System.IO;
using SYRELIN.RosettaNet;

// Converts the sample text file to XML by its import layout, then that XML back to text by
// the map folder, and prints both results. The outputs go to a temporary folder.
class Program
{
    static int Main()
    {
        string sample = Path.Combine(AppContext.BaseDirectory, "sample");
        string work = Directory.CreateTempSubdirectory("rosettanet-example").FullName;
        string xml = Path.Combine(work, "fac.xml");
        string txt = Path.Combine(work, "fac_out.txt");

        var fromTxt = new SYRELIN.RosettaNet.FromTxt.Transform();
        if (!fromTxt.GenArchivo(Path.Combine(sample, "fac.txt"), Path.Combine(sample, "import.xml"), xml, ""))
        {
            Console.Error.WriteLine("GenArchivo: " + fromTxt.ErrorDescripcion);
            return 1;
        }
        Console.WriteLine(File.ReadAllText(xml));

        var toTxt = new Transform();
        toTxt.ToTxt(xml, Path.Combine(sample, "map"), txt);
        if (!File.Exists(txt))
        {
            Console.Error.WriteLine("ToTxt: Result " + toTxt.Result + " " + toTxt.Error);
            return 1;
        }
        Console.WriteLine(File.ReadAllText(txt));
        Directory.Delete(work, true);
        return 0;
    }
}
