/*
 * Builds the application-level state machine over AppStateMachineContext and registers a
 * BattleState and a TestingState, each constructed with the shared context and stored in States
 * under its own MyState key.
 */
using Code.Game.OfficeGame.GameStates;
using Code.Game.TestingLevel;
using Code.Infrastructure.Generators;
using Code.Infrastructure.StateMachine;

namespace Code.Infrastructure.App
{
    [global::Code.Infrastructure.Generators.StateMachine(typeof(AppStateMachineContext), typeof(AppStates))]
    public class AppStateMachine : AbstractStateMachine<AppStates, AppStateMachineContext>
    {
        public AppStateMachine(AppStateMachineContext context) : base(context)
        {
            var battleState = new BattleState(StateMachineContext);
            States.Add(battleState.MyState, battleState);

            var testingLevelState = new TestingState(StateMachineContext);
            States.Add(testingLevelState.MyState, testingLevelState);
        }
    }
}
