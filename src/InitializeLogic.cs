/// <summary>
/// First event of every history: creates the model. The game scene replays it first, so the seats
/// chosen at the title are set up again on a fresh model.
/// </summary>
public class InitializeLogic : ControlEvent {

    public override void Do(Control c) {
        Logic.I.State = new Model();
    }
}
