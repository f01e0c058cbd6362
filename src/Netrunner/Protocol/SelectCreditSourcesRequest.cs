namespace Netrunner.Protocol;

using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;

public class SelectCreditSourcesRequest : DecisionRequest
{
	public int AmountToPay;

	public List<CreditSource> LegalSources;

	public override bool IsSatisfiedBy(DecisionResponse baseResponse, GameSession gameSession)
	{
		if (baseResponse is not SelectCreditSourcesResponse response)
		{
			return false;
		}
		// The chosen amounts must sum exactly to the cost. Paying 2 from one source and 1 from
		// another matches AmountToPay 3; overpaying is rejected too.
		if (response.ChosenSources.Sum((CreditSource x) => x.Amount) != AmountToPay)
		{
			return false;
		}
		Dictionary<CreditSource, int> used = new Dictionary<CreditSource, int>();
		foreach (CreditSource src in response.ChosenSources)
		{
			CreditSource candidate;
			if (src.Type == CreditSourceType.Card)
			{
				// Card sources are matched by type and card id. Every other source type is matched
				// by type alone.
				candidate = LegalSources.FirstOrDefault((CreditSource x) => x.Type == src.Type && x.CardId == src.CardId);
			}
			else
			{
				candidate = LegalSources.FirstOrDefault((CreditSource x) => x.Type == src.Type);
			}
			if (candidate == null)
			{
				return false;
			}
			// A single chosen source may not give less than zero, and the chosen sources drawing on
			// one legal source may not together give more than that legal source offers.
			used.TryGetValue(candidate, out int already);
			if (src.Amount < 0 || src.Amount > candidate.Amount - already)
			{
				return false;
			}
			used[candidate] = already + src.Amount;
		}
		return true;
	}
}
