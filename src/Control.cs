/*
 * Runs the game as a queue of events. addEvent puts events in a pending list, and the coroutine
 * started in Start takes them one at a time: it appends each to the history, seeds Random, calls
 * Do to change state, waits the seconds Act returns, then saves. The history is stored as JSON in
 * PlayerPrefs, so load and reprocessEvents can rebuild state by running Do again with each event's
 * stored seed. undo and lazyUndo take events off the end of the history, by calling Act in reverse
 * or by replaying what is left.
 */
using BUtility;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UniExtensions;
using UniExtensions.Async;
using UnityEngine;

public abstract class Control : MonoBehaviour {
    /// <summary>
    /// True while reprocessEvents replays history; addEvent drops new events and save does nothing
    /// while it is set, and events read it to skip side effects such as starting timers or telling
    /// the adventure generator.
    /// </summary>
    [HideInInspector]
    public bool QReprocessingEvents;
    /// <summary>
    /// Set only around the Do call in processEvents, so addEvent can mark events added from inside
    /// another event's Do.
    /// </summary>
    bool myQProcessingEvent;

    public abstract void OnEventsReprocessed();

    public bool QCanSave = true;

    [HideInInspector]
    public string SaveFilename = "autosave";

    protected List<ControlEvent> myPendingEvents = new List<ControlEvent>();
    protected List<ControlEvent> myEvents = new List<ControlEvent>();


    protected virtual void Start() {
        StartCoroutine(processEvents());
    }

    IEnumerator processEvents() {
        yield return null;

        while (true) {
            if (myPendingEvents.Count > 0) {
                var e = myPendingEvents.Pop(0);
                myEvents.Add(e);

                myQProcessingEvent = true;
                // A fresh seed is drawn and stored before Do so reprocessEvents can repeat the
                // same draws; Random.Range with int bounds never returns int.MaxValue.
                e.Seed = Random.Range(int.MinValue, int.MaxValue);
                Random.InitState(e.Seed);
                e.Do(this);
                myQProcessingEvent = false;

                // Act runs after the flag is cleared, so events it adds are not marked as spawned;
                // a positive delay holds the queue that long before the save and the next event.
                float delay = e.Act();
                if (delay > 0) {
                    yield return new WaitForSeconds(delay);
                }

                save(SaveFilename);
            } else {
                yield return null;
            }
        }
    }

    public void addEvent(ControlEvent e, bool qFront = false) {
        // On replay the events that Do would add are already in the stored list, so adding them
        // again would duplicate them.
        if (QReprocessingEvents) {
            return;
        }

        e.QSpawnedDuringEvent = myQProcessingEvent;

        if (qFront) {
            myPendingEvents.Insert(0, e);
        } else {
            myPendingEvents.Add(e);
        }

        if (myPendingEvents.Count > 100) {
            Debug.Log("Control::addEvent - Warning: There are " + myPendingEvents.Count + " pending events.");
        }
    }

    /// <summary>
    /// Rebuilds state by running only Do for each stored event, with no Act, so no visuals, delays
    /// or saves happen during replay. Each Do draws from the seed its event kept when it first ran.
    /// </summary>
    protected void reprocessEvents(List<ControlEvent> events) {
        // myEvents is cleared first, so callers must pass a separate list (lazyUndo copies the
        // history for this); the given list is emptied as its events are popped.
        myEvents.Clear();
        myPendingEvents.Clear();
        QReprocessingEvents = true;

        while (events.Count > 0) {
            var e = events.Pop(0);
            myEvents.Add(e);
            Random.InitState(e.Seed);
            e.Do(this);
        }

        QReprocessingEvents = false;
        OnEventsReprocessed();
    }

    public void undo() {
        ControlEvent e = myEvents.Pop(-1);
        // A non-undoable event is put back so the history and the pending events are left unchanged.
        if (!e.QUndoable) {
            myEvents.Add(e);
            Debug.Log("Control::undo - Attempting to undo an event that can't be undone.");
            return;
        }
        // Pending events are dropped, and the history is saved before Act(true), so the save no
        // longer holds the undone event.
        myPendingEvents.Clear();
        save(SaveFilename);
        e.Act(true);

        // The newest remaining event is undone while it has QContinueUndo; e.g. for history [P1,
        // E1, E2], with engine events continuing and player events not, E2 and E1 are undone and
        // P1 stays.
        while (myEvents.Count > 0 && myEvents[myEvents.Count - 1].QContinueUndo) {
            e = myEvents.Pop(-1);
            save(SaveFilename);
            e.Act(true);
        }
    }

    public void lazyUndo() {
        myPendingEvents.Clear();

        // Walks back from the newest event, removing undoable ones and keeping the rest, and stops
        // after the first event whose QContinueUndo is false; for [P1, E1, E2] all three are
        // removed.
        for (int i = myEvents.Count - 1; i >= 0; i--) {
            ControlEvent lastEvent = myEvents[i];
            if (lastEvent.QUndoable) {
                myEvents.RemoveAt(i);
            }
            if (!lastEvent.QContinueUndo) { break; }
        }
        // Saved before the replay, because save does nothing while QReprocessingEvents is set.
        save(SaveFilename);

        List<ControlEvent> events = new List<ControlEvent>();
        events.AddRange(myEvents);
        myEvents.Clear();
        reprocessEvents(events);
    }

    public string save(string name) {
        if (QReprocessingEvents || !QCanSave) { return null; }

        // TypeNameHandling.All writes each event's concrete type so load can rebuild the list of
        // abstract ControlEvent.
        var settings = new JsonSerializerSettings {

            TypeNameHandling = TypeNameHandling.All
        };
        string json = JsonConvert.SerializeObject(myEvents, Formatting.Indented, settings);


        PlayerPrefs.SetString("MainMenuSave", json);
        PlayerPrefs.Save();

        return null;
    }


    public void saveScreenshot() {
        // Gives persistentDataPath/savedGames/<SaveFilename>/Snapshot.png.
        string path = Application.persistentDataPath + "/savedGames/" + SaveFilename;
        Application.CaptureScreenshot(path + "/Snapshot.png");
    }

    public List<ControlEvent> load(string name) {
        var events = new List<ControlEvent>();
        var fileContents = PlayerPrefs.GetString("MainMenuSave");
        events.AddRange(JsonConvert.DeserializeObject<List<ControlEvent>>(fileContents,
            new JsonSerializerSettings {
                TypeNameHandling = TypeNameHandling.Auto
            }));
        return events;
    }

}
