/*
 * Trashing this card runs a chain of instructions that share the "set_aside_cards" list. The chain
 * stores the top 6 stack cards, moves them to the set-aside zone, offers installs from among them,
 * then shuffles 3 of the rest into the stack and removes the others from the game. Each later step
 * maps stored cards through NewVersion ?? ci to reach their current instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netrunner.Engine;
using UnityEngine;

namespace Netrunner.Cards
{
    public class Gachapon : CardRules
    {
        public override void OnInstantiate()
        {
            AddPaidAbility(Costs.TRASH)
                .Description(
                    "Set aside the top 6 cards of your stack. You may install 1 program or virtual resource from among the set aside cards, paying 2{credit} less. Shuffle 3 of the remaining cards into your stack, then remove the rest from the game.")
                .Instruction().OnBegin(data =>
                {
                    // The list is captured before the move below because, once the cards leave the
                    // stack, StackTop(6) would name different cards.
                    data.Store("set_aside_cards", data.GameState.StackTop(6));
                })
                .Effects(data => new MoveCardsEffect(data.GameState.StackTop(6), CardInstanceZoneType.SetAside, false))
                .Instruction().ResolutionTimeActions(GachaponRTA).Instruction().Targets(data =>
                {
                    // Exactly 3 targets are drawn from stored cards still in SetAside, so a card
                    // installed earlier is excluded. With 6 set aside and 1 installed, 3 of the 5
                    // left are chosen.
                    return new TargetDefinition()
                    {
                        ChoosingPlayer = PlayerSide.Runner,
                        Min = 3,
                        Max = 3,
                        ValidTargets = data.Retrieve<List<CardInstance>>("set_aside_cards").ConvertAll(ci => ci.NewVersion ?? ci).FindAll(ci => ci.Zone == CardInstanceZoneType.SetAside),
                    };
                })
                .Effects(data =>
                {
                    // The remainder are the set-aside cards that were not targeted; in the
                    // example, 5 - 3 = 2 are removed from the game. Null effects are filtered out
                    // before returning.
                    return new RulesEffect[]
                    {
                        new ShuffleCardsIntoZoneEffect(data.GetTargetList(), CardInstanceZoneType.Stack),
                        MoveCardsEffect.CreateRemoveFromGame(data.Retrieve<List<CardInstance>>("set_aside_cards").ConvertAll(ci => ci.NewVersion ?? ci).FindAll(ci => ci.Zone == CardInstanceZoneType.SetAside && !data.GetTargetList().Contains(ci))),
                    }.Where(effect => effect != null).ToArray();
                });

            // Offers each program or virtual resource among the stored cards as an install at 2
            // credits less, plus a pass action so the Runner can decline.
            AvailableAction[] GachaponRTA(AbilityInvocationData data)
            {
                return data.Retrieve<List<CardInstance>>("set_aside_cards").ConvertAll(ci => ci.NewVersion ?? ci).Where(ci => ci.IsProgram || ci.IsVirtualResource)
                    .Select(ci => new AvailableAction() { Type = PlayerActionType.InstallRunner, Card1 = ci, CreditCostModifier = -2 })
                    .Append(new AvailableAction() { Type = PlayerActionType.PassPriority }).ToArray();
            }
        }
    }
}
