/*
 * Owns a TcpClient created with the wrapper, connects it synchronously, and closes it on Dispose.
 * Dispose calls after the first do nothing.
 */
using System.Net.Sockets;

namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public class TcpClientWrapper : ITcpClientWrapper, IDisposable
{
    private readonly TcpClient _tcpClient = new TcpClient();

    public void Connect(string hostname, int port)
    {
        _tcpClient.Connect(hostname, port);
    }

    private bool _isDisposed;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_isDisposed) return;
        if (disposing)
        {
            _tcpClient.Close();
        }
        _isDisposed = true;
    }
}
