/*
 * Contract for a client link: send text, poll received messages, check or close.
 */
using System.Collections.Generic;

public interface IClientConnection
{
	void Send(string str);
	List<string> RetrieveMessages();
	bool IsConnected();
	void Disconnect();
}
