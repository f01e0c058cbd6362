/*
 * Describes one action a player may take: the action type, the cards, server and ability involved,
 * and flags that waive or modify costs. ActionsAreTheSame compares two candidates. Convert moves
 * an action into another game state's objects through a ConversionContext. ToString gives a
 * readable label for each type.
 */
using System.Collections.Generic;

namespace Netrunner.Engine {
  public class AvailableAction {
    public PlayerActionType Type;
    public CardInstance Card1;
    public CardInstance Card2;  // Sometimes Card1 is installed onto Card2
    public Server Server;
    public Ability Ability;
    public AbilityActivation AbilityActivationSource;
    public AbilityActivation PendingTrigger;
    public AutoTriggerStep AutoTriggerStep;
    /// <summary>
    /// Starts at -1 unless set.
    /// </summary>
    public int DestinationIndex = -1;
    public int CreditCostModifier;
    public bool IgnoreAllCosts;
    public bool IgnoreAdditionalCosts;
    public bool IgnoreInstallCosts;
    public bool IgnoreCreditCosts;
    // Servers that can't be run for this action.
    public List<Server> ProhibitedServers;

    /// <summary>
    /// Actions of different types never match. Types not listed below never match either, even when
    /// their fields are equal.
    /// </summary>
    public static bool ActionsAreTheSame(AvailableAction a, AvailableAction b)
    {
      if (a.Type != b.Type) return false;
      switch (a.Type)
      {
        case PlayerActionType.TagTrash:
        case PlayerActionType.BasicAccessTrash:
        case PlayerActionType.PlayEventOrOp:
        case PlayerActionType.Score:
        case PlayerActionType.InstallCorp:
        case PlayerActionType.InstallRunner:
          // These types match only when both actions have no AbilityActivationSource. Example: an
          // InstallRunner with a source against one without gives false, and so does a pair where
          // both have a source. Cards are not compared here.
          return a.AbilityActivationSource == null ? b.AbilityActivationSource == null : false;
        case PlayerActionType.Activate:
          // Matches on the same card and ability, whatever the activation source, server or cost
          // flags.
          return a.Card1 == b.Card1 && a.Ability == b.Ability;
        default:
          return false;
      }
    }

    public AvailableAction Convert(ConversionContext context) {
      // Value fields, including the cost flags, are copied as they are; ProhibitedServers gets
      // a new list holding the matching servers of the target state.
      AvailableAction ret = (AvailableAction)this.MemberwiseClone();
      ret.ProhibitedServers = this.ProhibitedServers?.ConvertAll(s => context.GetServer(s));
      ret.Card1 = context.GetCardInstance(this.Card1);
      ret.Card2 = context.GetCardInstance(this.Card2);
      ret.Server = context.GetServer(this.Server);
      ret.AbilityActivationSource = context.GetAbilityActivation(this.AbilityActivationSource);
      ret.PendingTrigger = context.GetAbilityActivation(this.PendingTrigger);
      // The ability object is kept as is rather than remapped, as in
      // AbilityInvocationData.Convert.
      ret.Ability = this.Ability;
      return ret;
    }

    public override string ToString() {
      switch (Type) {
        case PlayerActionType.Activate:
          return $"Activate {Card1} - {Ability}";
        case PlayerActionType.Advance:
          return $"Advance {Card1}";
        case PlayerActionType.SelectTrigger:
          return $"Select to trigger {Card1}";
        case PlayerActionType.ClickForCredit:
          return "Click for credit";
        case PlayerActionType.PassPrevention:
          return "Pass Prevention";
        case PlayerActionType.PassPriority:
          return "Pass Priority";
        case PlayerActionType.Rez:
          return $"Rez {Card1}";
        case PlayerActionType.ClickToDraw:
          return "Click to draw";
        case PlayerActionType.PlayEventOrOp:
          return $"Play {Card1}" + (Card2 != null ? $" on {Card2}" : "");
        case PlayerActionType.Purge:
          return $"Purge virus counters";
        case PlayerActionType.TagTrash:
          return $"Trash {Card1}";
        case PlayerActionType.BasicAccessTrash:
          return $"Trash accessed card";
        case PlayerActionType.InstallRunner:
          return $"Install {Card1}" + (Card2 != null ? $" on {Card2}" : "");
        case PlayerActionType.InstallCorp:
          // A host card takes priority over the server in the label. A null Server with no host
          // reads as a new remote.
          if (Card2 != null) return $"Host {Card1} on {Card2}";
          if (Server == null) return $"Install {Card1} to new remote";
          return $"Install {Card1} to {Server}";
        case PlayerActionType.Run:
          return $"Run {Server}";
        case PlayerActionType.ShakeTag:
          return "Shake Tag";
        case PlayerActionType.Score:
          return $"Score {Card1}";
        case PlayerActionType.Wish:
          return "Wish";
        default:
          // Fallback for types with no label, showing the raw type.
          return $"??? - {Type}";
      }
    }
  }
}
