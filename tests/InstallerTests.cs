/*
 * Tests the installer's two log writers, configuration loading, version comparison and per-dock
 * registry flags with xUnit. xUnit creates a new instance for each test, so each test gets its own
 * temporary folder, made in the constructor and deleted with its contents in Dispose. The log
 * writers keep their log in a static Log property, so Dispose closes any open one before the
 * folder is deleted.
 */
using IXVEVO;
using IXVEVO.FirmwareInstaller;
using System;
using System.IO;
using Xunit;

public class InstallerTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public InstallerTests()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        CheckVersionLogWriter.Log?.Dispose();
        InstallLogWriter.Log?.Dispose();
        Directory.Delete(folder, true);
    }

    [Fact]
    public void CheckLogIsWrittenOnlyForACheck()
    {
        string path = Path.Combine(folder, "check.txt");
        CheckVersionLogWriter.InitializeLog(path, true).WriteLine("DMC: installed 1.0.0.0");
        // Closing the log before reading the file back makes the written line appear in it.
        CheckVersionLogWriter.Log.Dispose();
        Assert.Equal("DMC: installed 1.0.0.0", File.ReadAllText(path).Trim());

        string notChecked = Path.Combine(folder, "none.txt");
        // With the flag false no file is created, even after a line is written.
        CheckVersionLogWriter.InitializeLog(notChecked, false).WriteLine("DMC");
        Assert.False(File.Exists(notChecked));
    }

    [Fact]
    public void CheckLogFallsBackWhenItsPathCannotBeOpened()
    {
        // The "missing" subfolder is never created, so the path cannot be opened, yet writing
        // still succeeds without a file.
        string path = Path.Combine(folder, "missing", "check.txt");
        CheckVersionLogWriter.InitializeLog(path, true).WriteLine("DMC");
        Assert.False(File.Exists(path));
    }

    [Fact]
    public void InstallLogIsAppendedWithErrors()
    {
        string path = Path.Combine(folder, "install.log");
        // The earlier line survives, so the log appends rather than overwrites; only the end of
        // the error line is fixed.
        File.WriteAllText(path, "earlier run\n");
        InstallLogWriter.InitializeLog(path, true).Error("Force option disabled.");
        InstallLogWriter.Log.Dispose();
        string[] lines = File.ReadAllLines(path);
        Assert.Equal("earlier run", lines[0]);
        Assert.EndsWith("Error: Force option disabled.", lines[1]);
    }

    [Fact]
    public void ShippedConfigurationIsReadAndAMissingOneRefused()
    {
        // Reads the configuration copied beside the tests; PackagePath is the base directory
        // without its trailing separator.
        Configuration configuration = Configuration.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Configuration.FileName));
        Assert.Equal(2, configuration.DeviceVID.Count);
        Assert.Equal(configuration.DeviceVID.Count, configuration.DevicePID.Count);
        Assert.Contains(configuration.Firmware, entry => entry.DisplayName == configuration.DMCDisplayName);
        Assert.Equal(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar), configuration.PackagePath);

        // The fresh temporary folder holds no configuration, so Load returns null.
        Assert.Null(Configuration.Load(Path.Combine(folder, Configuration.FileName)));
    }

    [Fact]
    public void APieceIsOutOfDateWhenOlderOrUnreadable()
    {
        FirmwareDisplay piece = new FirmwareDisplay(new FirmwareEntry { DisplayName = "DMC", Version = "1.2.0.0" }, null);
        piece.InstalledVersion = "1.10.0.0";
        Assert.False(piece.OutOfDate);
        piece.InstalledVersion = "1.2.0.0";
        Assert.False(piece.OutOfDate);
        piece.InstalledVersion = "1.1.9.0";
        Assert.True(piece.OutOfDate);
        // An unreadable installed version counts as out of date.
        piece.InstalledVersion = null;
        Assert.True(piece.OutOfDate);
    }

    [Fact]
    public void ANewerPieceIsDowngradedOnlyWithForce()
    {
        FirmwareDisplay piece = new FirmwareDisplay(new FirmwareEntry { DisplayName = "DMC", Version = "1.2.0.0" }, null);
        piece.InstalledVersion = "1.3.0.0";
        Assert.False(piece.CanInstall(false));
        Assert.True(piece.CanInstall(true));
    }

    [Fact]
    public void RegistryFlagsAreKeptPerDockAndReset()
    {
        // A unique serial keeps this key apart from other docks and earlier runs.
        string serial = "TEST" + Guid.NewGuid().ToString("N");
        WinRegistry dock = new WinRegistry(serial);
        Assert.True(dock.IsOpened);
        dock.UpdateFirmwareAutoShutdown = dock.SHUTDOWN_UPDATE_BIT | dock.SILENT_UPDATE_BIT;
        dock.ErrorCode = 105;
        Assert.Equal(dock.SILENT_UPDATE_BIT, dock.UpdateFirmwareAutoShutdown & dock.SILENT_UPDATE_BIT);
        Assert.Equal(105, dock.ErrorCode);
        Assert.False(dock.Force);

        dock.Reset();
        Assert.Equal(0, dock.UpdateFirmwareAutoShutdown);
        Assert.Equal(0, dock.ErrorCode);
        // Removes the test dock's key so the run leaves nothing behind.
        Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(WinRegistry.KeyPath + "\\" + serial);
    }
}
