using UnityEngine;
using System.Collections;
using flippant;

/**
 * This is the class which is the script provider for the ViewLogin prefab and controls
 * the appearance and the selection state of the prefab. Everything is done via settings
 * selectable in the editor.
 */
public class ViewLogin : MonoBehaviour {

    /// <summary>
    /// The position of this login around the table.
    /// </summary>
    public int TablePosition;
    
    /// <summary>
    /// The state of the ViewLogin prefab.
    /// </summary>
    public enum LoginState { FREE, BUSY, HUMAN, AI };

    /// <summary>
    /// The prefab's parent's pie menu.
    /// </summary>
    public PieMenu LoginMenu;
    
    /// <summary>
    /// The sprite representing Nobody.
    /// </summary>
    public Sprite Nobody;
    /// <summary>
    /// The sprite representing SelectingPlayer.
    /// </summary>
    public Sprite SelectingSprite;

    /// <summary>
    /// The sprite representing Add Human.
    /// </summary>
    public Sprite AddHuman;
    /// <summary>
    /// The sprite representing Remove Player.
    /// </summary>
    public Sprite RemovePlayer;
    /// <summary>
    /// The sprite representing Add AI.
    /// </summary>
    public Sprite AddAI;

    /// <summary>
    /// A handler used to learn when the prefab changes state.
    /// </summary>
    /// <param name="me">The instance of this prefab.</param>
    /// <param name="selection">The LoginState of the instance of this prefab.</param>
    public delegate void NewSelectionHandler(ViewLogin me, LoginState selection);
    /// <summary>
    /// An event which notifies the presenter if the a user changes the state of this prefab.
    /// </summary>
    public event NewSelectionHandler SelectionChanged;

    /// <summary>
    /// Initializes the pie menu with options and icons; represents the
    /// primary presentational portion of this prefab (though changing icons).
    /// </summary>
    /// <returns>The coroutine.</returns>
    IEnumerator Start()
    {
        // Waiting one frame lets the pie menu finish its own setup before options are assigned.
        yield return new WaitForEndOfFrame();

        // Slot order is 0 = none, 1 = remove, 2 = human, 3 = AI. processOption relies on these
        // indices.
        LoginMenu.options
        (
            new Sprite[]
            {
                null,
                RemovePlayer,
                AddHuman,
                AddAI
            },
            processOption
        );

        LoginMenu.optionVisibility(new bool[] {false, false, true, true});
        LoginMenu.currentIcon(Nobody);
    }

    /// <summary>
    /// Handles a selection in the pie menu.
    /// </summary>
    /// <param name="index">The index of the pie option selected.</param>
    /// <param name="qSelected">If there is one.</param>
    private void processOption(int index, bool qSelected)
    {
        LoginState state = LoginState.FREE;

        // -1 comes when the menu opens or closes without an option. qSelected true goes back to
        // FREE, otherwise the seat shows as BUSY while choosing.
        if (index == -1)
        {
            if (qSelected)
            {
                LoginMenu.currentIcon(Nobody);
                state = LoginState.FREE;
            }
            else
            {
                LoginMenu.currentIcon(SelectingSprite);
                state = LoginState.BUSY;
            }
        } else if (index == 3) {
            // Each choice hides its own option and shows the others; slot 0 is always hidden.
            LoginMenu.optionVisibility(new bool[] { false, true, true, false });
            LoginMenu.currentIcon(AddAI);
            state = LoginState.AI;
        }
        else if (index == 1)
        {
            LoginMenu.optionVisibility(new bool[] { false, false, true, true });
            LoginMenu.currentIcon(Nobody);
            state = LoginState.FREE;
        }
        else if (index == 2)
        {
            LoginMenu.optionVisibility(new bool[] { false, true, false, true });
            LoginMenu.currentIcon(AddHuman);
            state = LoginState.HUMAN;
        }

       // Raised on every selection, including when the menu is closed, so listeners can get FREE
       // repeatedly.
       if (SelectionChanged != null) SelectionChanged(this, state);
    }
}
