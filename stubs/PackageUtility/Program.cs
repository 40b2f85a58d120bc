// Stand-in for PackageUtility.exe: "unzipdir ZIP FOLDER" creates FOLDER, extracts ZIP into it and exits 0 on success.
using System;
using System.IO;
using System.IO.Compression;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 3 || args[0] != "unzipdir")
        {
            Console.Error.WriteLine("usage: PackageUtility.exe unzipdir ZIP FOLDER");
            return 2;
        }
        try
        {
            Directory.CreateDirectory(args[2]);
            ZipFile.ExtractToDirectory(args[1], args[2]);
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }
}
