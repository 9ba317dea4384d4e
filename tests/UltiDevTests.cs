/*
 * Builds UltiDevWebServerProConfig, which registers a web application in the metabase file for
 * each server folder. It then checks that registration happens once, that only folders that exist
 * are listed with their URLs, and that the program prints a failure when the metabase cannot be
 * written. The constructor deletes the metabase and makes the enumDb and WWWROOT_sql2005 folders,
 * and Dispose removes the parent folder after each test.
 */
using System;
using System.IO;
using System.Reflection;
using RegisterUltiDevWebServicePro;
using UWS.Configuration;
using Xunit;
using ServerTypes = RegisterUltiDevWebServicePro.UltiDevWebServerProConfig.RalvavanServerTypes;

/// <summary>
/// The install folder is ProgramFiles\ralvavan\One Album Server; Mono's ProgramFiles is "", so
/// it lies at /ralvavan here.
/// </summary>
public class UltiDevTests : IDisposable
{
    static readonly string ServerFolder = Path.Combine(Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "ralvavan"), "One Album Server");

    public UltiDevTests()
    {
        File.Delete(Metabase.FilePath);
        Directory.CreateDirectory(Path.Combine(ServerFolder, "enumDb"));
        Directory.CreateDirectory(Path.Combine(ServerFolder, "WWWROOT_sql2005"));
    }

    public void Dispose()
    {
        Directory.Delete(Path.GetDirectoryName(ServerFolder), true);
    }

    [Fact]
    public void BothApplicationsAreRegisteredOnceAndListed()
    {
        UltiDevWebServerProConfig config = new UltiDevWebServerProConfig();
        DateTime written = File.GetLastWriteTimeUtc(Metabase.FilePath);
        UltiDevWebServerProConfig again = new UltiDevWebServerProConfig();

        // Building the config again leaves the file untouched, so the applications are not
        // registered twice.
        Assert.Equal(written, File.GetLastWriteTimeUtc(Metabase.FilePath));
        Assert.Equal("http://localhost:10123/enumDb/", again.ralvavanServerList[ServerTypes.enumDB].url);
        Assert.Equal("http://localhost:2499/", again.ralvavanServerList[ServerTypes.sql2005].url);
        Assert.Equal(2, config.ralvavanServerList.Count);
        Assert.Equal("http://localhost:10123/enumDb/", UltiDevWebServerProConfig.getRALVAVAN_LocalWebServiceURL(ServerTypes.enumDB));
        // There is no sql2000 folder, so no URL is returned for it.
        Assert.Null(UltiDevWebServerProConfig.getRALVAVAN_LocalWebServiceURL(ServerTypes.sql2000));
        Assert.Equal("Service.asmx", Metabase.FindApplication(UltiDevWebServerProConfig._guid_enumDB).DefaultDocument);
    }

    [Fact]
    public void WithoutTheFoldersNoServerIsListed()
    {
        Directory.Delete(ServerFolder, true);

        Assert.Empty(new UltiDevWebServerProConfig().ralvavanServerList);
        // With the folders gone nothing is listed, yet the application is still registered in the
        // metabase.
        Assert.NotNull(Metabase.FindApplication(UltiDevWebServerProConfig._guid_sql2005));
    }

    [Fact]
    public void AFailedRegistrationIsPrinted()
    {
        // A folder at the metabase's path makes writing the file fail.
        Directory.CreateDirectory(Metabase.FilePath);
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        // Console output is captured and restored in finally, so the printed message can be
        // checked without affecting later tests.
        Console.SetOut(output);
        try
        {
            typeof(UltiDevWebServerProConfig).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
        }
        finally
        {
            Console.SetOut(console);
            Directory.Delete(Metabase.FilePath);
        }

        Assert.StartsWith("Failed to register application on the Ultidev Server. Error 1110151649. Details: " +
            "Encounter an error trying to register application on Ultidev server. Error 1110151007!", output.ToString());
    }
}
