/*
 * Runs a Radicale server as a child process for a whole xUnit test collection. The constructor
 * writes a users file and a config into a new temp folder, picks a loopback port, starts the
 * interpreter and polls until the port accepts TCP connections. Tests read ServiceUri and the
 * credentials, and call AddUser to append more users to the same file while the server runs.
 * Dispose kills the process tree and deletes the folder.
 */
using Xunit;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Seldevex.Providers.Dav.Synchronizer.Tests;

/// <summary>
/// Starts Debian's Radicale (python3 -m radicale) on 127.0.0.1 on a free port, with a throwaway htpasswd user and
/// storage folder, and stops it after the tests. RADICALE_PYTHON names another interpreter that has the module.
/// </summary>
public sealed class RadicaleFixture : IDisposable
{
    /// <summary>
    /// Every user this fixture writes, including those from AddUser, gets this same password in
    /// plain text.
    /// </summary>
    public const string User = "tester";
    public const string Password = "secret-Pa55";

    /// <summary>
    /// Radicale refuses request bodies above this many bytes with 413.
    /// </summary>
    public const int MaxContentLength = 20000;

    private readonly Process _process;
    /// <summary>
    /// Root of everything the server reads and writes: users file, config and collection storage.
    /// It is also the lock object in AddUser, and Dispose deletes it recursively.
    /// </summary>
    private readonly string _folder;

    public RadicaleFixture()
    {
        _folder = Path.Combine(Path.GetTempPath(), "seldevex-radicale-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_folder);
        File.WriteAllText(Path.Combine(_folder, "users"), $"{User}:{Password}\n");

        // Binding port 0 lets the OS choose a free loopback port, which is read back and released
        // so Radicale can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var config = Path.Combine(_folder, "config");
        // Plain htpasswd encryption matches the users file above. owner_only rights confine each
        // user to their own collections. max_content_length makes oversized bodies fail with 413.
        File.WriteAllText(config, $"""
            [server]
            hosts = 127.0.0.1:{Port}
            max_content_length = {MaxContentLength}
            [auth]
            type = htpasswd
            htpasswd_filename = {Path.Combine(_folder, "users")}
            htpasswd_encryption = plain
            [rights]
            type = owner_only
            [storage]
            filesystem_folder = {Path.Combine(_folder, "collections")}
            [web]
            type = none
            [logging]
            level = warning
            """);

        // RADICALE_PYTHON wins when set; otherwise the absolute path is used if present, else the
        // bare name is looked up on PATH.
        var python = Environment.GetEnvironmentVariable("RADICALE_PYTHON");
        if (string.IsNullOrWhiteSpace(python))
            python = File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3";

        _process = Process.Start(new ProcessStartInfo(python, ["-m", "radicale", "--config", config])
        {
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            UseShellExecute = false
        }) ?? throw new InvalidOperationException("Radicale did not start.");
        // Both redirected streams are read and discarded, so server output cannot fill a pipe and
        // stall the process.
        _process.ErrorDataReceived += (_, _) => { };
        _process.OutputDataReceived += (_, _) => { };
        _process.BeginErrorReadLine();
        _process.BeginOutputReadLine();

        // Polls every 100 ms. The catch filter swallows refused connects only before the 30-second
        // deadline and while the process lives; after that the SocketException escapes and the
        // fixture fails.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, Port);
                break;
            }
            catch (SocketException) when (DateTime.UtcNow < deadline && !_process.HasExited)
            {
                Thread.Sleep(100);
            }
        }
    }

    public int Port { get; }

    /// <summary>
    /// A further user with a principal of its own, so a test sees only the collections it made.
    /// </summary>
    public (string User, string Password) AddUser()
    {
        var user = "user-" + Guid.NewGuid().ToString("N")[..8];
        lock (_folder)
            File.AppendAllText(Path.Combine(_folder, "users"), $"{user}:{Password}\n");
        return (user, Password);
    }

    public Uri ServiceUri => new($"http://127.0.0.1:{Port}/");

    /// <summary>
    /// The finally disposes the handle and removes the folder even if Kill throws; an IOException
    /// from the delete is ignored.
    /// </summary>
    public void Dispose()
    {
        try
        {
            if (!_process.HasExited)
                _process.Kill(entireProcessTree: true);
            _process.WaitForExit(5000);
        }
        finally
        {
            _process.Dispose();
            try { Directory.Delete(_folder, recursive: true); } catch (IOException) { }
        }
    }
}

/// <summary>
/// xUnit creates one RadicaleFixture for all classes marked with this Name and disposes it after
/// the last of them.
/// </summary>
[CollectionDefinition(Name)]
public sealed class RadicaleCollection : ICollectionFixture<RadicaleFixture>
{
    public const string Name = "Radicale";
}
