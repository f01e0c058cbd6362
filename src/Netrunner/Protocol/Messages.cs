/*
 * Declares the messages passed between client and server. Management messages cover matchmaking,
 * friend matches, match creation, errors, match end and conceding. Two envelope classes, one per
 * direction, carry them, with one field per message kind, so a sender fills only the fields it
 * needs and leaves the rest null. Decision requests and responses ride inside
 * ServerToClientRequest and ClientToServerResponse as an untyped object next to a Type string.
 */
using System;
using System.Collections.Generic;

namespace Netrunner.Protocol;

// --------------------
// Management messages
// --------------------
public class ConnectionInfoMessage
{
	public int ClientId;

	public string ServerVersion;
}
public class RequestMatchMessage
{
	/// <summary>
	/// Each deck list is an array of strings; both sides' lists are sent in one request.
	/// </summary>
	public string[] RunnerDeckList;
	public string[] CorpDeckList;
}
public class RequestFriendMatchMessage
{
	public string[] RunnerDeckList;
	public string[] CorpDeckList;
}
public class JoinFriendMatchMessage
{
	public string[] RunnerDeckList;
	public string[] CorpDeckList;
	public string FriendMatchCode;
}
public class MatchCreatedMessage
{
	// This is the match ID that starts off all further communication about
	// this match.
	public Guid MatchId;
	public PlayerSide AssignedSide;
}
public class FriendMatchWaitingMessage
{
	public string FriendMatchCode;
}
public class ErrorMessage
{
	public string Text;
}
public class MatchEndedMessage
{
	public PlayerSide Winner;
	public MatchEndReason Reason;
	public string Error;
}
public class ConcedeMessage
{
	// No fields needed since we know who sent the message
}

// --------------------
// Wrapper messages
// --------------------
public class ServerToClientMessage
{
	public int MessageId;

	/// <summary>
	/// A list, so one message can carry several game state snapshots at once.
	/// </summary>
	public List<GameStateModel> GameStates;

	public ServerToClientRequest Request;

	public List<string> GameLogEvents;

	// Add messages like this
	public MatchCreatedMessage MatchCreatedMsg;
	public ConnectionInfoMessage ConnectionInfoMsg;
	public MatchEndedMessage MatchEndedMessage;
	public FriendMatchWaitingMessage FriendMatchWaitingMessage;
	public ErrorMessage ErrorMessage;
}

public class ClientToServerMessage
{
	public ClientToServerResponse Response;

	// Add messages like this
	public RequestMatchMessage RequestMatchMsg;
	public RequestFriendMatchMessage RequestFriendMatchMsg;
	public JoinFriendMatchMessage JoinFriendMatchMsg;
	public ConcedeMessage ConcedeMsg;
}

public class ServerToClientRequest
{
	public PlayerSide Side;

	public string Type;

	/// <summary>
	/// Declared as object, so the field itself fixes no class; the Type string next to it travels
	/// with the payload.
	/// </summary>
	public object Request;
}
public class ClientToServerResponse
{
	public int ResponseId;

	public string Type;

	/// <summary>
	/// Declared as object like the request payload, with the Type string sent alongside.
	/// </summary>
	public object Response;
}
