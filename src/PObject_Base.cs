using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class PObject_Base : MonoBehaviour
{
    /// <summary>
    /// Descrição:
    ///  Construção atual.
    /// </summary>
    public SO_Base build;

    /// <summary>
    /// Descrição:
    ///  Informações da Construção.
    /// </summary>
    protected UIPanelItem UIPanelItem;

    /// <summary>
    /// Descrição:
    ///  Responsável pela interação de mouse e das outras tags.
    /// </summary>
    protected TapOnObject tapOnObject;

    /// <summary>
    /// Descrição:
    ///  Responsável pelas notificações do jogo.
    /// </summary>
    protected Notification notification;

    /// <summary>
    /// Descrição:
    ///  Quantos dias essa construção está em jogo?
    /// </summary>
    protected DateTime buildDate;

    private AdjustRedMesh[] redMeshes;

    private bool loadSaveGame;

    private bool childState = true;

    public int builtMapIndex = 1;

    public string GetBuildDate()
    {
        return buildDate.ToString("dd/MM/yyyy");
    }

    public string GetTimeInGame()
    {

        // Elapsed time since construction, measured against the real clock rather than game time.
        TimeSpan elapsed = DateTime.Now - buildDate;

        // Minutes are shown only while under a day. For example 2 days 3 hours gives "2 d 3 h ",
        // and 0 days 0 hours 5 minutes gives "5 min".
        return (elapsed.Days <= 0 ? String.Empty : elapsed.Days + " d ") +
            (elapsed.Hours <= 0 ? String.Empty : elapsed.Hours + " h ") +
            (elapsed.Days > 0 ? String.Empty : elapsed.Minutes + " min");

    }


    /// <summary>
    /// Descrição:
    ///  Retorna TRUE se o jogador estiver no mapa que a construção existe.
    /// </summary>
    public bool CurrentActiveObject()
    {
        return GameManager.CurrentMapIndex == builtMapIndex;
    }

    protected virtual void Start()
    {

        // A building restored from a save keeps the date and map read in LoadSavedData; only newly
        // placed ones take the current time and map.
        if (!loadSaveGame)
        {

            buildDate = DateTime.Now;

            // ElectricCentral keeps its preset map index, and a current index of -1 is never
            // stored.
            if (GameManager.CurrentMapIndex != -1 && this.GetType() != typeof(ElectricCentral))
            {
                builtMapIndex = GameManager.CurrentMapIndex;
            }

        }

        // Inactive children are included so the red meshes can be re-enabled after the children
        // are hidden.
        redMeshes = GetComponentsInChildren<AdjustRedMesh>(true);

        // Encontra o "TapOnObject" da cena principal.
        tapOnObject = FindObjectOfType<TapOnObject>();

        // Encontra o painel de informação da construção.
        try
        {
            UIPanelItem = tapOnObject.ObjectUI.GetComponent<UIPanelItem>();
        }
        catch
        {
        }

        notification = FindObjectOfType<Notification>();

    }

    protected virtual void Update()
    {

        // The info panel may not exist yet at Start; until it is found, Update returns early and
        // no map visibility switching happens.
        if (UIPanelItem == null)
        {
            try
            {
                UIPanelItem = tapOnObject.ObjectUI.GetComponent<UIPanelItem>();
            }
            catch
            {
                return;
            }

        }

        if (notification == null)
        {
            notification = FindObjectOfType<Notification>();
        }

        // Visibility is only toggled on a change of map, tracked by childState, so children are
        // not reactivated every frame.
        if (CurrentActiveObject() && !childState)
        {

            childState = true;

            if (GameManagerClasses.IsEqualOrSubClass(this, typeof(GenericEnergyTechnology)))
            {
                (this as GenericEnergyTechnology).EnableObject(childState);
            }
            else
            {
                EnableObject(childState);
            }

        }
        else if (!CurrentActiveObject() && childState)
        {

            childState = false;

            if (GameManagerClasses.IsEqualOrSubClass(this, typeof(GenericEnergyTechnology)))
            {
                (this as GenericEnergyTechnology).EnableObject(childState);
            }
            else
            {
                EnableObject(childState);
            }

        }

    }

    /// <summary>
    /// Hides or shows the building when the player leaves or enters its map: colliders on this
    /// object, every direct child and the red mesh components.
    /// </summary>
    protected virtual void EnableObject(bool enable)
    {

        Collider[] colls = GetComponents<Collider>();
        foreach (Collider col in colls)
        {
            col.enabled = enable;
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(enable);
        }

        for (int i = 0; i < redMeshes.Length; i++)
        {
            redMeshes[i].enabled = enable;
        }

    }

    /// <summary>
    /// Keeps the global building list from holding destroyed instances.
    /// </summary>
    protected virtual void OnDestroy()
    {
        GameManager.GameBuildings.Remove(this);
    }

    /// <summary>
    /// Layout, 28 bytes: int map index, long build date, three floats for position, one float for Y
    /// rotation. LoadSavedData must read in the same order, and subclasses append after it.
    /// </summary>
    public virtual byte[] GetDataToSave()
    {

        List<byte> bytes = new List<byte>();

        // Armazenar a posição no mapa que foi construída.
        bytes.AddRange(BitConverter.GetBytes(builtMapIndex));

        // Armazenar o tempo em que foi construída.
        bytes.AddRange(BitConverter.GetBytes(buildDate.ToBinary()));

        // Armazenar as posições da construção.
        bytes.AddRange(BitConverter.GetBytes(transform.position.x));
        bytes.AddRange(BitConverter.GetBytes(transform.position.y));
        bytes.AddRange(BitConverter.GetBytes(transform.position.z));
        bytes.AddRange(BitConverter.GetBytes(transform.eulerAngles.y));

        return bytes.ToArray();

    }

    public virtual int LoadSavedData(byte[] array, int index)
    {

        // Set before Start runs so Start does not overwrite the loaded date and map index.
        loadSaveGame = true;

        try
        {
            // A loaded building is already placed, so placement handling is switched off; objects
            // without PlaceableObject skip this silently.
            PlaceableObject placeable = GetComponent<PlaceableObject>();
            placeable.Placed = true;
            placeable.enabled = false;
        } catch { }

        // Carregar a posição no mapa que foi construída.
        builtMapIndex = BitConverter.ToInt32(array, index);
        index += 4;

        // Carregar o tempo em que foi construída.
        buildDate = DateTime.FromBinary(BitConverter.ToInt64(array, index));
        index += 8;

        // Carregar as posições da construção.
        Vector3 loadPos = new Vector3();
        loadPos.x = BitConverter.ToSingle(array, index);
        index += 4;
        loadPos.y = BitConverter.ToSingle(array, index);
        index += 4;
        loadPos.z = BitConverter.ToSingle(array, index);
        index += 4;
        transform.position = loadPos;

        // Only the Y angle is restored; X and Z keep their current values.
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, BitConverter.ToSingle(array, index), transform.eulerAngles.z);
        index += 4;

        return index;

    }
}
