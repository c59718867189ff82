/*
 * Presents a newly obtained character. It empties the display container, copies that character's
 * model from the character select view, and offers Keep for a new character or Sell for a
 * duplicate. For up to three seconds only Back holds focus; once that time passes or Back is
 * clicked, the Open sequence plays and focus moves to whichever choice is active. Ambient volume
 * is set to -80 while the view is shown, and Hide restores it to 0 and empties the container
 * again.
 */
using UnityEngine;
using System.Collections;

public class CharacterGetView : GuiView
{
    public TMPro.TextMeshPro Title;
    public TMPro.TextMeshPro SellText;
    public GuiButton Keep;
    public GuiButton Gift;
    public GuiButton Sell;
    public GuiButton Back;
    public GameObject CharacterContainer;

    protected override void Start()
    {
        base.Start();
        SellText.text = SellText.sceneText.Replace("{C}", GameVars.CoinsForDuplicateCharacter.ToString());
    }

    public void ShowAnimated(string characterName, bool duplicate)
    {
        base.ShowAnimated();
        if(Game.Instance.Mixer != null)
        {
            Game.Instance.Mixer.SetFloat("ambientVolume", -80);
        }
        // DestroyImmediate is needed so that childCount drops on each pass; a deferred Destroy
        // would leave the child in place and the loop would never end.
        while(CharacterContainer.transform.childCount > 0)
        {
            DestroyImmediate(CharacterContainer.transform.GetChild(0).gameObject);
        }
        var character = Characters.ByName(characterName);
        string title = duplicate ? I2.Loc.ScriptLocalization.YouGotCharacterAgain : I2.Loc.ScriptLocalization.YouGotCharacter;
        Title.text = title.Replace("{Character}", character.DisplayName);
        LoadCharacter(characterName);
        Keep.gameObject.SetActive(duplicate == false);
        Sell.gameObject.SetActive(duplicate);
        // Both choices end in Game.Instance.LoadCharacter; selling also credits
        // GameVars.CoinsForDuplicateCharacter, saves and animates the credit counter.
        Keep.Click = () =>
        {
            HideAnimated();
            Game.Instance.LoadCharacter(characterName);
        };
        Sell.Click = () =>
        {
            HideAnimated();
            SaveGame.Instance.Coins += GameVars.CoinsForDuplicateCharacter;
            SaveGame.Instance.Save();
            Gui.Views.CreditCounter.Count(GameVars.CoinsForDuplicateCharacter);
            Game.Instance.LoadCharacter(characterName);
        };

        StartCoroutine(OpenCoroutine());
    }

    public override void Hide()
    {
        base.Hide();
        while(CharacterContainer.transform.childCount > 0)
        {
            DestroyImmediate(CharacterContainer.transform.GetChild(0).gameObject);
        }
        if(Game.Instance.Mixer != null)
        {
            Game.Instance.Mixer.SetFloat("ambientVolume", 0);
        }
    }

    IEnumerator OpenCoroutine()
    {
        bool click = false;
        Gui.Instance.UpdateFocus(Back);
        Back.Click = () =>
        {
            click = true;
        };

        float startTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startTime < 3f)
        {
            if (click)
            {
                break;
            }
            yield return null;
        }
        Gui.Instance.UpdateFocus(null);
        // Skips the Open step if the view was hidden during the wait.
        if (Visible)
        {
            Back.Click = null;
            Play("Open");
            if (Keep.gameObject.activeSelf)
            {
                Gui.Instance.UpdateFocus(Keep);
            }
            else if (Sell.gameObject.activeSelf)
            {
                Gui.Instance.UpdateFocus(Sell);
            }
        }
    }

    void LoadCharacter(string characterName)
    {
        var mesh = Gui.Views.CharacterSelect.CharacterMesh(characterName);
        if (mesh == null)
        {
            Debug.LogError("Can't find character for CharacterGet with name " + SaveGame.Instance.ArrivalCharacter);
            return;
        }

        // The source model may carry NotOwnedMaterial from CharacterSelectView, which backs up the
        // originals through MaterialBackup first, so the copy goes through
        // MaterialBackup.RestoreAll; it is then placed at the container origin at a tenth of its
        // scale with no rotation.
        mesh = Instantiate(mesh);
        MaterialBackup.RestoreAll(mesh);
        mesh.transform.parent = CharacterContainer.transform;
        mesh.transform.localPosition = Vector3.zero;
        mesh.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        mesh.transform.localRotation = Quaternion.identity;
    }
}
