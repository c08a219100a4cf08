/*
 * Base type for queued events: Do changes the model and is replayed on load, and Act shows the
 * result and returns seconds for the queue to wait, taking true when undone. QUndoable and
 * QContinueUndo steer Control's undo; engine events continue an undo, player events stop it.
 */
using BUtility;
using System;
using UnityEngine;

[Serializable]
public abstract class ControlEvent {

    public bool QUndoable;
    public bool QContinueUndo;
    public bool QSpawnedDuringEvent;
    /// <summary>
    /// Seeds Random for Do, so a replay draws what the first run drew.
    /// </summary>
    public int Seed;

    public abstract void Do(Control c);

    public virtual float Act(bool qUndo = false) {
        return 0;
    }
}

[Serializable]
public class EDelay : ControlEvent {
    float myDelay;

    public EDelay(float delay) {
        myDelay = delay;
        QUndoable = true;
        QContinueUndo = true;
    }

    public override void Do(Control c) {
    }

    public override float Act(bool qUndo) {
        // An undo needs no wait.
        return qUndo ? 0 : myDelay;
    }
}

public class EngineEvent : ControlEvent {

    public EngineEvent() {
        QUndoable = true;
        QContinueUndo = true;
    }

    public override void Do(Control c) {
        throw new NotImplementedException();
    }
}

public class PlayerEvent : ControlEvent {

    public PlayerEvent() {
        QUndoable = true;
        QContinueUndo = false;
    }

    public override void Do(Control c) {
        throw new NotImplementedException();
    }
}
