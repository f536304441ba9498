/*
 * Abstraction over opening a TCP connection to a hostname and port.
 */
namespace ValroVo.Agent.Domain.Core.HostSettings.Services;

public interface ITcpClientWrapper
{
	void Connect(string hostname, int port);
}
