/*
 * Builds and runs a horizontal character carousel. Start keeps only the children of
 * CharactersParent whose names match a known character, wraps each in a copy of ButtonTemplate
 * placed Separation apart inside the scroll content, and wires its buttons. On every visible
 * frame, Update marks the item nearest the scroll origin as selected, enlarges it to CenterScale
 * and spreads its neighbours apart. Showing fills in prices, jumps to the current character and
 * greys out unowned models, then disables the main camera after the intro; hiding turns the camera
 * and game input back on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class CharacterSelectView : GuiView
{
    public GuiButton CloseButton;
    public GuiButton ResetGame;
    public GuiButton RestorePurchases;
    public GameObject ButtonTemplate;
    public Transform CharactersParent;
    public GuiScroll Scroll;
    public Material NotOwnedMaterial;

    public float Separation = 16.1f;
    public float CenterScale = 1.5f;

    /// <summary>
    /// Item views in carousel order; item i rests at Separation * i, shifted by the selection
    /// offsets set in Update.
    /// </summary>
    List<CharacterSelectItemView> Buttons = new List<CharacterSelectItemView>();
    public TMPro.TextMeshPro CountText;

    /// <summary>
    /// Index into Buttons of the item nearest the scroll origin, recomputed on each visible frame.
    /// </summary>
    int selectedButton = 0;

    protected override void Start()
    {
        base.Start();
        var characterModels = new List<GameObject>();
        // Children that have no matching character entry are destroyed, so only known characters
        // become items.
        for (int i = 0; i < CharactersParent.childCount; i++)
        {
            var child = CharactersParent.GetChild(i).gameObject;
            if (Characters.ByName(child.name) != null)
            {
                characterModels.Add(child);
            }
            else
            {
                Destroy(child);
            }
        }

        var itemPosition = Vector3.zero;
        for (int i = 0; i < characterModels.Count; i++)
        {
            var go = Instantiate(ButtonTemplate);
            go.transform.parent = Scroll.Content;
            go.transform.localPosition = itemPosition;
            go.transform.localScale = Vector3.one;
            CharacterSelectItemView itemView = go.GetComponent<CharacterSelectItemView>();
            Buttons.Add(itemView);

            go.SetActive(true);
            var characterName = characterModels[i].name;
            // Copying i into a loop-local variable gives each click lambda its own index instead
            // of the shared loop counter.
            var index = i;

            var character = Characters.ByName(characterName);
            if (character == null)
            {
                Debug.LogError("No character named " + characterName);
            }
            var displayName = string.IsNullOrEmpty(character.DisplayName) ? character.Name : character.DisplayName;
            itemView.Title.text = itemView.Title.sceneText.Replace("{Character}", displayName);
            itemView.Character = character;
            itemView.Index = index;
            itemView.CharacterButton.Click = () =>
            {
                CharacterButton(itemView);
            };
            itemView.PlayButton.Click = () =>
            {
                LoadCharacter(characterName);
            };
            itemView.BuyButton.Click = () =>
            {
                BuyCharacter(character);
            };
            // The special buy button reuses the regular purchase handler.
            itemView.SpecialBuyButton.Click = itemView.BuyButton.Click;
            // Moves the model under the item's Content so that it moves and scales with the item,
            // eight units along Vector3.back.
            characterModels[i].transform.parent = itemView.Content;
            characterModels[i].transform.localPosition = Vector3.back * 8;
            itemPosition += Vector3.right * Separation;
        }
        // The template is hidden once cloning is done; each clone was activated separately above.
        ButtonTemplate.SetActive(false);
                
        CloseButton.Click = () =>
        {
            HideAnimated();
        };

        RestorePurchases.Click = () =>
        {
            SingletonMonoBehaviour<Purchaser>.Instance.RestorePurchases();
        };

        if (ResetGame != null)
        {
            ResetGame.Click = () =>
            {
                SaveGame.ClearSaveGame();
                if (Gui.HasInstance())
                {
                    Gui.Instance.HideAll();
                }
                SceneManager.LoadScene(0);
            };
        }

        Gui.Instance.FocusChanged += GuiFocusChanged;
    }

    void UpdateCountText()
    {
        // Fills {N} with the owned count and {T} with the total; it runs on each show, so a
        // purchase appears the next time the screen opens.
        CountText.text = CountText.sceneText.Replace("{N}", Characters.OwnedCount.ToString()).Replace("{T}", Characters.Total.ToString());
    }

    void GuiFocusChanged(GuiView view)
    {

    }

    /// <summary>
    /// Searches only the direct children of CharactersParent. An item view matches by the name of
    /// its Content's first child, and any other child matches by its own name; returns null when
    /// nothing matches. CharacterGetView uses the result as the model it copies.
    /// </summary>
    public GameObject CharacterMesh(string name)
    {
        for(int i = 0; i < CharactersParent.childCount; i++)
        {
            var child = CharactersParent.GetChild(i);
            var itemView = child.GetComponent<CharacterSelectItemView>();
            if(itemView != null && itemView.Content.GetChild(0).name == name)
            {
                return itemView.Content.GetChild(0).gameObject;
            }
            else if(child.name == name)
            {
                return child.gameObject;
            }
        }
        return null;
    }

    void CharacterButton(CharacterSelectItemView itemView)
    {
        // On the centred item, fires the buy button if it is visible and Gui.AppleTV is set, then
        // either fires the special buy button under the same conditions or, failing that, fires
        // the play button if it is visible. Any other item is scrolled to the centre.
        if (Buttons[selectedButton] == itemView)
        {
            if(itemView.BuyButton.gameObject.activeInHierarchy && Gui.AppleTV)
            {
                itemView.BuyButton.Click();
            }
            if(itemView.SpecialBuyButton.gameObject.activeInHierarchy && Gui.AppleTV)
            {
                itemView.SpecialBuyButton.Click();
            }
            else if (itemView.PlayButton.gameObject.activeInHierarchy)
            {
                itemView.PlayButton.Click();
            }
        }
        else
        {
            GoToCharacter(itemView.Index);
        }
    }

    void BuyCharacter(Character character)
    {
        SingletonMonoBehaviour<Purchaser>.Instance.BuyCharacter(character.Name);
    }

    void LoadCharacter(string character)
    {
        // Returns without hiding when the character is not owned; otherwise hides the screen and
        // passes the name to Game.Instance.LoadCharacter.
        var owned = SaveGame.Instance.CharacterOwned(character);
        if (owned == false)
        {
            return;
        }
        HideAnimated();
        Game.Instance.LoadCharacter(character);
    }

    void GoToCharacter(int index)
    {
        // A negative offset moves the content left: index 2 with Separation 16.1 targets x =
        // -32.2, which puts that item at the scroll origin.
        Scroll.TargetOffset = new Vector3(-Separation * index, 0);
    }

    protected override void Update()
    {
        base.Update();
        if (!Visible)
        {
            return;
        }

        // Content width runs from the first item centre to the last plus one window width: 10
        // items at 16.1 give 144.9 plus the window width.
        Scroll.ContentSize = new Vector3(Separation * (Buttons.Count - 1) + Scroll.Window.size.x, Scroll.Window.size.y);

        // Picks the item whose local position plus scroll offset has the smallest length; because
        // the comparison is strict, a tie keeps the lower index.
        float min = float.MaxValue;
        for (int i = 0; i < Buttons.Count; i++)
        {
            float dist = (Buttons[i].transform.localPosition + Scroll.Offset).magnitude;
            if (dist < min)
            {
                min = dist;
                selectedButton = i;
            }
        }

        for (int i = 0; i < Buttons.Count; i++)
        {
            Buttons[i].Selected(i == selectedButton);
            Buttons[i].TargetScale = i == selectedButton ? Vector3.one * CenterScale : Vector3.one;
            // Neighbours shift by Separation * (CenterScale - 1) / 2 to make room for the enlarged
            // centre item: with 16.1 and 1.5 that is 4.025 units, left items moving left and right
            // items moving right.
            if (i < selectedButton)
            {
                Buttons[i].TargetPosition = new Vector3(Separation * i - Separation * (CenterScale - 1) / 2, 0, 0);
            }
            else if (i == selectedButton)
            {
                Buttons[i].TargetPosition = new Vector3(Separation * i, 0, 0);
            }
            else if (i > selectedButton)
            {
                Buttons[i].TargetPosition = new Vector3(Separation * i + Separation * (CenterScale - 1) / 2, 0, 0);
            }

        }
    }

    public override void ShowAnimated()
    {
        base.Show();
        for (int i = 0; i < Buttons.Count; i++)
        {
            // Prices come from the Purchaser only when one exists; otherwise BuyText keeps its
            // previous text.
            if (SingletonMonoBehaviour<Purchaser>.HasInstance())
            {
                for (int j = 0; j < Buttons[i].BuyText.Length; j++)
                {
                    Buttons[i].BuyText[j].text = SingletonMonoBehaviour<Purchaser>.Instance.CharacterPrice(Buttons[i].Character.Name);
                }
            }
            // Sets Offset rather than TargetOffset, so the carousel jumps straight to the current
            // character instead of scrolling to it, and then focuses that character's button.
            if (Buttons[i].Character.Name == SaveGame.Instance.CurrentCharacter)
            {
                Scroll.Offset = new Vector3(-Separation * i, 0);
                Scroll.UpdateContentPosition();
                Gui.Instance.UpdateFocus(Buttons[i].CharacterButton);
            }

            if(Buttons[i].Character.Name == Characters.Instance.DoubleCoinCharacter)
            {
                Buttons[i].SpecialText.text = I2.Loc.ScriptLocalization.DoubleCoinDescription.Replace("{Bonus}", GameVars.SpecialCharacterBonus.ToString());
                Buttons[i].SpecialBling.PlaySingle("LoopBling1");
            }
            if (Buttons[i].Character.Name == Characters.Instance.InstantArrivalCharacter)
            {
                Buttons[i].SpecialText.text = I2.Loc.ScriptLocalization.InstantArrivalDescription.Replace("{Bonus}", GameVars.SpecialCharacterBonus.ToString());
                Buttons[i].SpecialBling.PlaySingle("LoopBling2");
            }
        }

        if (GameInput.HasInstance())
        {
            GameInput.Instance.Enabled = false;
        }
        // The main camera is turned off only once the intro finishes, so the game is still
        // rendered during the intro.
        Play("Intro", () =>
        {
            if (Game.HasInstance())
            {
                Game.Instance.MainCamera.Camera.enabled = false;
            }
        });

        // Runs on every show, so the greyed-out models follow ownership changes made since the
        // last show.
        UpdateCharactersMaterials();

        StartCoroutine(ShowCoroutine());
        UpdateCountText();
    }

    /// <summary>
    /// For each model, sets the flying pose with PermanentLoop at weight zero (Update raises it as
    /// the item grows) and calls MaterialBackup.RestoreAll. If the character is not owned, it then
    /// backs up the material of each renderer using either of two listed shaders and replaces it
    /// with NotOwnedMaterial.
    /// </summary>
    void UpdateCharactersMaterials()
    {
        for (int i = 0; i < CharactersParent.childCount; i++)
        {
            var child = CharactersParent.GetChild(i);
            var itemView = child.GetComponent<CharacterSelectItemView>();
            GameObject go = null;
            if (itemView != null)
            {
                go = itemView.Content.GetChild(0).gameObject;
            }
            else
            {
                go = child.gameObject;
            }
            if (itemView != null)
            {
                itemView.Animator = go.GetComponentInChildren<Animator>();
            }
            if (itemView != null && itemView.Animator)
            {
                itemView.Animator.SetBool("flying", true);
                itemView.Animator.SetFloat("direction", 0.5f);
                var layerIndex = itemView.Animator.GetLayerIndex("PermanentLoop");
                if(layerIndex >= 0)
                {
                    itemView.Animator.SetLayerWeight(layerIndex, 0);
                }
            }

            MaterialBackup.RestoreAll(go);

            var owned = SaveGame.Instance.CharacterOwned(go.name);
            if (!owned)
            {
                // Includes inactive children, so hidden parts of the model are greyed out too.
                var renderers = go.GetComponentsInChildren<Renderer>(true);
                foreach (var r in renderers)
                {
                    if (r.sharedMaterial.shader.name == "Pomelo/ToonLighting" || r.sharedMaterial.shader.name == "Unlit/Texture")
                    {
                        MaterialBackup.Backup(r);
                        r.sharedMaterial = NotOwnedMaterial;
                    }
                }
            }
        }
    }

    IEnumerator ShowCoroutine()
    {
        for (int i = 0; i < Buttons.Count; i++)
        {
            Buttons[i].Play("Intro");
        }
        yield return null;
    }

    public override void HideAnimated()
    {
        // Turns game input and the main camera back on before the outro, undoing what ShowAnimated
        // turned off.
        if (GameInput.HasInstance())
        {
            GameInput.Instance.Enabled = true;
        }
        if (Game.HasInstance())
        {
            Game.Instance.MainCamera.Camera.enabled = true;
        }
        for (int i = 0; i < Buttons.Count; i++)
        {
            Buttons[i].Play("Outro");
        }
        base.HideAnimated();
    }

    public override bool OnMenuButton()
    {
        // Consumes the menu button and closes the screen only while it is visible and not already
        // hiding; otherwise returns false so the button can be handled elsewhere.
        if (Visible && !Hiding)
        {
            HideAnimated();
            return true;
        }
        return false;
    }

    public override bool HandlesMenuButton()
    {
        return Visible && !Hiding;
    }
}
