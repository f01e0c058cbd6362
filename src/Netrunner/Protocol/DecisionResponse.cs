/*
 * Defines the answer payloads a client returns for each kind of decision, one subclass per kind,
 * each holding only the chosen values. Requests test a response by its runtime subclass, so a
 * response built as the wrong subclass fails the check even when its values would fit.
 * SelectSubroutinesResponse can also build itself from a SelectSubroutinesRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Netrunner.Protocol;

public class DecisionResponse
{
}
public class AvailableActionsResponse : DecisionResponse
{
	public AvailableActionModel ChosenAction;
}
public class ChooseCardsResponse : DecisionResponse
{
	public List<int> ChosenCards;
}
public class JackOutOrContinueDecisionResponse : DecisionResponse
{
	public JackOutDecision Choice;
}
public class NumericDecisionResponse : DecisionResponse
{
	public int Value;
}
public class SelectSimpleOptionResponse : DecisionResponse
{
	public List<int> ChosenIndices;
}
public class SelectSubroutinesResponse : DecisionResponse
{
	public List<int> ChosenCards;

	public List<int> ChosenIndices;

	public static SelectSubroutinesResponse FromRequestAndSubList(DecisionRequest request, List<int> subIndices)
	{
		// The as-cast gives null for any other request type, and the assert stops there instead of
		// failing later on a null dereference.
		SelectSubroutinesRequest selectSubroutinesRequest = request as SelectSubroutinesRequest;
		Asserts.NotNull(selectSubroutinesRequest);
		// Single throws unless the request lists exactly one card, so this helper only serves
		// single-card subroutine choices.
		int cardId = selectSubroutinesRequest.Cards.Single();
		// ChosenCards repeats the one card id once per index so the two lists stay parallel; card
		// 7 with indices [0, 2] gives ChosenCards [7, 7] and ChosenIndices [0, 2]. ToList copies
		// subIndices, so later edits to the caller's list do not reach the response.
		return new SelectSubroutinesResponse
		{
			ChosenCards = Enumerable.Repeat(cardId, subIndices.Count).ToList(),
			ChosenIndices = subIndices.ToList()
		};
	}
}
public class SelectCardNameResponse : DecisionResponse
{
	public string Name;
}
public class ChooseCardTypeResponse : DecisionResponse
{
	public CardType Choice;
}
public class SelectServerResponse : DecisionResponse
{
	public int Choice;
}
public class ChooseNextAccessResponse : DecisionResponse
{
	public NextAccessChoiceType ChoiceType;

	public int KnownCardId;
}
public class OrderCardsResponse : DecisionResponse
{
	public List<int> OrderedCardIds;
}
public class GroupCardsResponse : DecisionResponse
{
	public List<List<int>> OrderedGroups;
}
public class SelectCreditSourcesResponse : DecisionResponse
{
	public List<CreditSource> ChosenSources;
}
