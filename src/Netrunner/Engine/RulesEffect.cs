namespace Netrunner.Engine
{
    /// <summary>
    /// Base of all effects. Initialize binds an effect to a session; Convert copies it into another
    /// session for prediction.
    /// </summary>
    public class RulesEffect
    {
        public CardInstance Source { get; private set; }
        public AbilityActivation AbilitySource { get; private set; }
        public PlayerSide Instigator { get; private set; }
        public PlayerSide InstigatorOverride { get; protected set; } //if effect is 'random', can override instigator to none.

        public int EffectID { get; private set; } = -1;

        protected GameSession mGameSession;

        public string Text { get; protected set; } //usually remains empty, but can be populated if specific rules text would be needed for UI.

        public RulesEffect Convert(ConversionContext context)
        {
            // The copy is shallow; subclasses remap their own card references in PostConvert.
            RulesEffect converted = (RulesEffect)this.MemberwiseClone();
            // Registered before remapping, so references back to this effect resolve to the copy.
            context.AddRulesEffect(this, converted);

            converted.mGameSession = context.GameSession;
            converted.EffectID = this.EffectID;
            converted.Source = context.GetCardInstance(this.Source);
            converted.AbilitySource = context.GetAbilityActivation(this.AbilitySource);
            converted.Instigator = this.Instigator;
            converted.InstigatorOverride = this.InstigatorOverride;

            PostConvert(converted, context);

            return converted;
        }

        protected virtual void PostConvert(RulesEffect converted, ConversionContext context) { }

        /// <summary>
        /// Prediction setup skips OnInitialize, so no card instances are made for predicted moves.
        /// </summary>
        public void Initialize(GameSession session, CardInstance cardSource, AbilityActivation abilitySource = null)
        {
            InitializePrediction(session, cardSource, abilitySource);
            OnInitialize();
        }

        public void InitializePrediction(GameSession session, CardInstance cardSource, AbilityActivation abilitySource = null)
        {
            mGameSession = session;
            Source = cardSource;
            AbilitySource = abilitySource;

            // Taking an id moves the game state's counter forward, predictions included.
            EffectID = mGameSession.GameState.GetNextId();

            Instigator = CalculateInstigator();
        }

        /// <summary>
        /// The override wins, then the ability's controller, then the card's side; with none set,
        /// None.
        /// </summary>
        PlayerSide CalculateInstigator()
        {
            if (InstigatorOverride != PlayerSide.None)
            {
                return InstigatorOverride;
            }
            if(AbilitySource != null)
            {
                return AbilitySource.Controller;
            }
            if(Source != null)
            {
                return Source.Info.Side;
            }
            return PlayerSide.None;
        }

        /// <summary>
        /// This function is run every time an actual timing engine instance is created.
        /// Action Effects created to determine the result of an ability will not call this function.
        /// </summary>
        public virtual void OnActivate() { }

        protected virtual void OnInitialize() { }

        public virtual bool WillChangeGameState() { return true; }

        public override string ToString()
        {
            return $"{GetType().Name}(ID:{EffectID})";
        }
    }
}
