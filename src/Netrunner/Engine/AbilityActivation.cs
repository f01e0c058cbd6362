namespace Netrunner.Engine
{
    /// <summary>
    /// One pending or running use of an ability: the ability, the data it runs with and who
    /// controls it. Ability is null for effects the game itself invokes.
    /// </summary>
    public class AbilityActivation
    {
        public Ability Ability;
        public AbilityInvocationData Data;
        public int AbilityActivationId;
        public PlayerSide Controller;
        public int SubroutineIndex = -1;

        public bool Optional
        {
            get { return Ability?.IsOptionalTrigger ?? false; }
        }

        /// <summary>
        /// Abilities are shared definitions and keep the same reference; the invocation data is
        /// converted into the context's game state.
        /// </summary>
        public AbilityActivation Convert(ConversionContext context)
        {
            AbilityActivation converted = (AbilityActivation)MemberwiseClone();
            context.AddAbilityActivation(this, converted);
            converted.Data = context.GetAbilityInvocationData(Data);
            return converted;
        }

        public override string ToString()
        {
            string source = Data?.SourceCard != null ? Data.SourceCard.Info.Title : "game";
            return $"[{AbilityActivationId}] {source}: {Ability?.ToString() ?? "game-invoked effect"} ({Controller})";
        }
    }
}
