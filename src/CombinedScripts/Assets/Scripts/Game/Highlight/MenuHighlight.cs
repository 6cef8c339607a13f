/*
 * Adds a HighlightObject to the root object, then turns it on for any positive highlight power and
 * off otherwise.
 */
using UnityEngine;

public class MenuHighlight : IInteractionHighlight {

    private HighlightObject highlighter;

    public void InitializeHighlights(GameObject rootObject) {

        // If the root already has one, highlighter stays null and DrawHighlight does nothing.
        if(rootObject.GetComponents<HighlightObject>().Length <= 0) {

            highlighter = rootObject.AddComponent<HighlightObject>();

        }

    }

    public void DrawHighlight(float highlightPower) {

        if(highlighter != null) {

            if(highlightPower > 0.0f) {
                highlighter.AddHighlight();
            } else {
                highlighter.RemoveHighlight();
            }

        }

    }

}
