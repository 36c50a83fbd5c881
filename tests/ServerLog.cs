using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Host;

/// <summary>
/// The server stand-in's lines (one a request) while it lives. It can hold back the answers to a
/// path: the stand-in logs a request before it answers it.
/// </summary>
sealed class ServerLog : IDisposable
{
    readonly List<string> lines = new List<string>();
    readonly Action<string> previous = GameScene.Log;
    readonly ManualResetEventSlim released = new ManualResetEventSlim(true);
    volatile string held;

    public ServerLog()
    {
        GameScene.Log = line =>
        {
            previous(line);
            if (!line.StartsWith("[server]"))
                return;
            lock (lines)
                lines.Add(line);
            string part = held;
            if (part != null && line.Contains(part))
                released.Wait(TimeSpan.FromSeconds(30));
        };
    }

    public void Hold(string part)
    {
        released.Reset();
        held = part;
    }

    public void Release()
    {
        held = null;
        released.Set();
    }

    public int Count(string part)
    {
        lock (lines)
            return lines.Count(l => l.Contains(part));
    }

    public string First(string part)
    {
        lock (lines)
            return lines.First(l => l.Contains(part));
    }

    public void Dispose()
    {
        Release();
        GameScene.Log = previous;
    }

    /// <summary>The request lines so far.</summary>
    public List<string> Lines
    {
        get { lock (lines) return new List<string>(lines); }
    }

    public bool Has(string part)
    {
        return Count(part) > 0;
    }
}
