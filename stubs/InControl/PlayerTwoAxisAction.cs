// Stand-in for the InControl input library: TwoAxisInputControl and PlayerTwoAxisAction (two axes made of four actions).
namespace InControl
{
    public class TwoAxisInputControl
    {
        public float X { get; protected set; }
        public float Y { get; protected set; }
    }

    public class PlayerTwoAxisAction : TwoAxisInputControl
    {
        readonly PlayerAction negativeXAction;
        readonly PlayerAction positiveXAction;
        readonly PlayerAction negativeYAction;
        readonly PlayerAction positiveYAction;

        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            negativeXAction = negativeX;
            positiveXAction = positiveX;
            negativeYAction = negativeY;
            positiveYAction = positiveY;
        }

        // After the four actions have updated: right minus left, up minus down.
        internal void Update()
        {
            X = positiveXAction.Value - negativeXAction.Value;
            Y = positiveYAction.Value - negativeYAction.Value;
        }
    }
}
