using System;
using System.IO;

/// <summary>
/// Test helper: the listing file that the listing stand-in reads on each request (.ci/run starts
/// it as "mono bin/ListingService.exe bin/listing.txt"). Both engines lead to the SQL Server
/// stand-in.
/// </summary>
public static class Listing
{
    public static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "listing.txt");
    public const string Sql2000 = "Persist Security Info=False;Integrated Security=SSPI;database=PCSECRETARY;server=(local);";
    public const string Sql2005 = "Data Source=(local);Initial Catalog=PCSECRETARY;User ID=sa;Password=sa;";

    public static void Ensure()
    {
        File.WriteAllText(FilePath, "sql2000\tpcsec\t" + Sql2000 + "\nsql2005\tpcsec\t" + Sql2005 + "\n");
    }
}
