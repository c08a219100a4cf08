/*
 * Links the main menu's login terminals to the game logic. Each non-null terminal's
 * SelectionChanged event goes to one handler. While a terminal is BUSY, the handler draws a line
 * from it to the play button and marks its table position busy. When it leaves BUSY, the handler
 * removes the line and queues an AddPlayer event. The class also exposes quality and fullscreen
 * settings.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using BUtility;

public class ViewMainMenu : MonoBehaviour
{
    public FadeButton PlayButton;
    public ViewLogin[] Terminal;

    public TexturedLine LinePrefab;
    /// <summary>
    /// Holds at most one line per terminal. Only terminals with an entry here send an AddPlayer
    /// event when they leave BUSY.
    /// </summary>
    private Dictionary<ViewLogin, TexturedLine> myLines = new Dictionary<ViewLogin, TexturedLine>();

    // LOGIC

    void Start()
    {
        foreach (ViewLogin t in Terminal
                .Where(t => t != null))
        {
            t.SelectionChanged += terminalStatusChanged;
        }
    }

    private void terminalStatusChanged(ViewLogin me, ViewLogin.LoginState state)
    {
        // A repeated BUSY creates no second line, but it still marks the position busy each time.
        if (state == ViewLogin.LoginState.BUSY)
        {
            // create new
            if (!myLines.ContainsKey(me))
            {
                myLines.Add(me, GameObject.Instantiate(LinePrefab));
                myLines[me].setLine(me.transform.position, PlayButton.transform.position, 5f, 0.04f);
            }

            // block
            Logic.I.markPositionBusy(me.TablePosition);
        }
        else
        {
            // remove existing
            if (myLines.ContainsKey(me))
            {
                TexturedLine line = myLines[me];
                myLines.Remove(me);
                // The event is queued only when a line existed, so a non-busy state without a
                // prior BUSY adds nothing. QAdd is true only for HUMAN or AI, and QAI only for AI.
                GameObject.Destroy(line.gameObject);

                // signal event
                Logic.I.addEvent(new AddPlayer()
                {
                    TablePos = me.TablePosition,
                    QAdd = (state.In(ViewLogin.LoginState.HUMAN, ViewLogin.LoginState.AI)),
                    QAI = (state == ViewLogin.LoginState.AI)
                }, false);
            }
        }
    }

    // PUBLICS

    public void setQuality(int level)
    {
        QualitySettings.SetQualityLevel(level, true);
    }

    public void toggleFullscreen()
    {
        Screen.fullScreen = !Screen.fullScreen;
    }
}
