/*
 * Builds a menu of four save slots and passes a slot choice to SaveManager before starting the
 * game through MainMenu. Each slot is labelled with its save's description, or "New Game" if the
 * slot has no valid save. Start takes the parent's local position as the layout cursor, builds the
 * slots and hides the menu. Show builds the slots only if they were not built before. A slot's
 * delete action hides this menu while a confirmation dialog is open. On confirm, it deletes the
 * save and turns that slot into a new-game slot in place. The back input hides the menu and
 * returns to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaveMenu : Singleton<SaveMenu>
{
    /// <summary>
    /// This layout cursor is passed by reference to ElementCreator for every slot it places.
    /// </summary>
    private Vector3     elementPosition     = Vector3.zero;
    public Transform    optionParent;

    private const int   amountOfSaveSlots   = 4;

    private bool        created             = false;

    public PlayerInteraction    backButton;

    void Start()
    {
        elementPosition = optionParent.localPosition;
        CreateSaveMenu();
        Hide();
    }
    
    private void CreateSaveMenu()
    {
        Singleton<ElementCreator>.instance.ResetMenu();

        for (int i = 0; i < amountOfSaveSlots; i++)
        {
            // Only the final slot (index 3) is flagged as last, so only that slot links onward to
            // the back button.
            CreateSaveSlot(i, i == amountOfSaveSlots - 1);
        }

        created = true;
    }

    public void CreateSaveSlot(int index, bool last)
    {
        string saveName = GetSaveName(index);

        // The first callback starts or loads the slot, and the second asks whether to delete it.
        var saveUi = Singleton<ElementCreator>.instance.CreateSaveSlot(saveName, optionParent, ref elementPosition,
            delegate(Text text)
            {
                // Validity is checked again at click time, so a slot that was deleted after the
                // menu was built starts a new game.
                if (IsNewGame(index))
                {
                    Debug.Log("New game slot " + index);
                    SaveManager.isNewGame = true;
                }
                else
                {
                    Debug.Log("Load game slot " + index);
                    SaveManager.isNewGame = false;
                }

                // The static save ID and new-game flag are assigned before StartGame runs, so both
                // hold this slot's values when it is called.
                SaveManager.saveID = index;
                Singleton<MainMenu>.instance.StartGame();

                Hide();
            },
            delegate (Text text)
            {
                Hide();

                Singleton<ConfirmationDialog>.instance.ShowQuestion(I2.Loc.LocalizationManager.GetTermTranslation("Popup: Delete save"),
                                                                        delegate() { 
                                                                                    Show();

                                                                                    DeleteSave(index);

                                                                                    // The existing slot is relabelled in place instead
                                                                                    // of rebuilding the menu, and its delete button is
                                                                                    // hidden because the slot is now empty.
                                                                                    SaveSlot ss = text.transform.GetComponentInParent<SaveSlot>();
                                                                                    ss.saveLabel.text = I2.Loc.LocalizationManager.GetTermTranslation("New Game");
                                                                                    saveName = I2.Loc.LocalizationManager.GetTermTranslation("New Game");
                                                                                    ss.SetDeleteButton(false);
                                                                                },
                                                                        delegate() { 
                                                                                    Show();
                                                                                });
            });

        // A delete button appears only on slots that hold a valid save.
        saveUi.SetDeleteButton(!IsNewGame(index));

        if (last)
            saveUi.SetNextInteraction(backButton);
    }

    /// <summary>
    /// Returns the description that SaveManager fills in for a valid save. A missing SaveManager or
    /// an invalid slot falls back to the literal "New Game", not the localized term used after a
    /// delete.
    /// </summary>
    public string GetSaveName(int index)
    {
        if (Singleton<SaveManager>.instance != null)
        {
            string description = string.Empty;
            if (Singleton<SaveManager>.instance.IsSaveValid(index, ref description))
            {
                return description;
            }
        }
        else
        {
            Debug.LogError("SaveManager is null");
        }

        return "New Game";
    }

    /// <summary>
    /// A slot counts as new when SaveManager reports it invalid. With no SaveManager, it logs an
    /// error and returns false, so the slot is treated as a load.
    /// </summary>
    private bool IsNewGame(int index)
    {
        if (Singleton<SaveManager>.instance != null)
        {
            string description = string.Empty;
            return !Singleton<SaveManager>.instance.IsSaveValid(index, ref description);
        }
        else
        {
            Debug.LogError("SaveManager is null");
        }

        return false;
    }

    private void DeleteSave(int index)
    {
        SaveManager.saveID = index;
        Singleton<SaveManager>.instance.DeleteSave(index);
    }

    public void Show()
    {
        // Builds the slots here if Start has not already done so.
        if (!created)
            CreateSaveMenu();
        gameObject.SetActive(true);
    }

    public bool IsShowing()
    {
        return gameObject.activeSelf;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void HideAndShowMain()
    {
        gameObject.SetActive(false);
        Singleton<MainMenu>.instance.Show();
    }

    void Update()
    {
        if (MenuNavigation.GetMenuBackButtonDown())
        {
            HideAndShowMain();
        }
    }
}
