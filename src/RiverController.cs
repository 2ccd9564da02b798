/*
 * Raises and lowers two water surfaces each frame from two fill levels. currentFill runs from 0 to
 * 1 and sets the river height between minHeight and maxHeight. currentBFill runs from 0 to 1.1 and
 * sets the dammed water between the river height and the lvlBarragem maximum. Both levels rise
 * while chuva's _Chuva is playing and fall otherwise. lockFill freezes them while the heights are
 * still applied. The children are active only while map index 2 is current. GetDataToSave and
 * LoadSavedData keep the levels and settings in a fixed 21-byte layout.
 */
using System.Collections.Generic;
using UnityEngine;

public class RiverController : MonoBehaviour
{


    public Transform aguaRio;
    public Transform aguaBarrada;
    [Header("Curso do rio")]
    public Transform pathParent;
    public float minHeight;

    public float maxHeight = 1;    
    [Range(0, 1)]
    public float vazaoBarragem = 1;
    public float fillController = 50;
    public bool test;
    [Header("Barragem lvl 0")]
    public float minHeightLVL0;
    public float maxHeightLVL0;
    [Header("Barragem lvl 1")]
    public float minHeightLVL1;
    public float maxHeightLVL1;

    private float currentFill;
    private float currentBFill;
    [HideInInspector]
    public bool lockFill;
    Chuva chuva;
    public int lvlBarragem = -1;
    private int currentMapIndex = -1;
    /// <summary>
    /// Scans path points from last to first and takes the first one with a lower z than the wheel
    /// that lies at least 30 units away. The wheel then takes only the yaw needed to face that
    /// point, keeping its x and z angles; if no point qualifies, nothing changes.
    /// </summary>
    public void CorrectRotation(Transform waterWheel)
    {


        for (int i = pathParent.childCount -1; i >= 0; i--)
        {
            Vector3 pos = pathParent.GetChild(i).position;
            if (pos.z < waterWheel.position.z && Vector3.Distance(pathParent.GetChild(i).position, waterWheel.position) >= 30)
            {
                Debug.Log(i);
                Vector3 rot = waterWheel.eulerAngles;
                waterWheel.LookAt(pathParent.GetChild(i));
                rot.y = waterWheel.eulerAngles.y;
                waterWheel.eulerAngles = rot;
                break;
            }
        }


    }

    public float GetCurrentBFill()
    {
        return currentBFill;
    }

    public void SetCurrentFill(float value)
    {
        currentFill = value;
    }
    public void SetCurrentBFill(float value)
    {
        currentBFill = value;
    }

    // Start is called before the first frame update
    void Start()
    {
        chuva = FindObjectOfType<Chuva>();
    }

    // Update is called once per frame
    void Update()
    {
        ControlaNivelRio();

        // Children are switched only when the map index changes, not every frame.
        if(currentMapIndex != GameManager.CurrentMapIndex)
        {
            currentMapIndex = GameManager.CurrentMapIndex;

            for (int i = 0; i < transform.childCount; i++)
            {

                transform.GetChild(i).gameObject.SetActive(currentMapIndex == 2);

            }

        }
    }

    void ControlaNivelRio()
    {
        if (!lockFill )
        {
            if (chuva._Chuva.isPlaying)
            {
                // With fillController 50, rain adds 1/25 per second, so the river fills from empty
                // in 25 seconds; strong rain adds another 1/50, about 16.7 seconds in total.
                currentFill = Mathf.Clamp(currentFill + Time.deltaTime / (fillController/2), 0, 1);
                if (chuva.forte)
                {
                    currentFill = Mathf.Clamp(currentFill + Time.deltaTime / fillController, 0, 1);
                }
            }
            else
            {
                // In dry weather the river drains 1/150 per second at fillController 50. With a
                // dam, vazaoBarragem 1 and currentBFill 1 add 2/150, so the river still rises by a
                // net 1/150.
                currentFill = Mathf.Clamp(currentFill - Time.deltaTime / (fillController*3), 0, 1);
                if (lvlBarragem != -1)
                {
                    currentFill = Mathf.Clamp(currentFill + Time.deltaTime * (vazaoBarragem*2) / (fillController*3) * currentBFill, 0, 1);
                }
            }



        }
       

        aguaRio.localPosition = new Vector3(aguaRio.localPosition.x, Mathf.Lerp(minHeight, maxHeight, currentFill), aguaRio.localPosition.z);

        // Without a dam, the dammed surface simply follows the river level and currentBFill is
        // left untouched.
        if (lvlBarragem == -1)
        {
            aguaBarrada.localPosition = new Vector3(aguaBarrada.localPosition.x, Mathf.Lerp(minHeight, maxHeight, currentFill), aguaBarrada.localPosition.z);
            return;
        }


        if (!lockFill)
        {
            if (chuva._Chuva.isPlaying)
            {
                currentBFill = Mathf.Clamp(currentBFill + Time.deltaTime / (fillController * (maxHeightLVL0 / 8)), 0, 1.1f);
                if (chuva.forte)
                {
                    currentBFill = Mathf.Clamp(currentBFill + Time.deltaTime / (fillController), 0, 1.1f);
                }
            }
            // Draining runs whether or not it rains and scales with vazaoBarragem. With
            // fillController 50 and maxHeightLVL0 8, rain adds 1/50 per second while draining
            // removes 7/400.
            currentBFill = Mathf.Clamp(currentBFill - Time.deltaTime / (fillController *(maxHeightLVL0 / 7)) * vazaoBarragem, 0, 1.1f);



        }

        if (lvlBarragem == 0)
        {
            // Mathf.Lerp clamps its factor, so a currentBFill above 1 gives the same height as 1.
            aguaBarrada.localPosition = new Vector3(aguaBarrada.localPosition.x, Mathf.Lerp(aguaRio.localPosition.y, maxHeightLVL0, currentBFill), aguaBarrada.localPosition.z);
        }
        else if (lvlBarragem == 1)
        {
            // At dam level 1, overflow above 1 is cut back while fills are unlocked.
            if (currentBFill > 1 && !lockFill)
            {
                currentBFill = 1f;                
            }
            aguaBarrada.localPosition = new Vector3(aguaBarrada.localPosition.x, Mathf.Lerp(aguaRio.localPosition.y, maxHeightLVL1, currentBFill), aguaBarrada.localPosition.z);

        }

    }





    /// <summary>
    /// Layout: four floats (16 bytes), an int (4) and a bool (1), which gives 21 bytes in
    /// BitConverter's machine byte order.
    /// </summary>
    public byte[] GetDataToSave()
    {

        List<byte> data = new List<byte>();

        data.AddRange(System.BitConverter.GetBytes(vazaoBarragem));
        data.AddRange(System.BitConverter.GetBytes(fillController));
        data.AddRange(System.BitConverter.GetBytes(currentFill));
        data.AddRange(System.BitConverter.GetBytes(currentBFill));
        data.AddRange(System.BitConverter.GetBytes(lvlBarragem));
        data.AddRange(System.BitConverter.GetBytes(lockFill));

        return data.ToArray();
    }

    /// <summary>
    /// Reads the layout written by GetDataToSave and returns the index just past it; a start of 100
    /// returns 121.
    /// </summary>
    public int LoadSavedData(byte[] array, int index)
    {
        vazaoBarragem = System.BitConverter.ToSingle(array, index);
        index += 4;
        fillController = System.BitConverter.ToSingle(array, index);

        index += 4;
        currentFill = System.BitConverter.ToSingle(array, index);

        index += 4;
        currentBFill = System.BitConverter.ToSingle(array, index);
        index += 4;
        // With lvlBarragem at -2, the stored level is read and then discarded, leaving a full
        // river and no dam.
        if (lvlBarragem == -2)
        {
            lvlBarragem = System.BitConverter.ToInt32(array, index);
            index += 4;
            SetCurrentFill(1);
            lvlBarragem = -1;
        }
        else
        {
            lvlBarragem = System.BitConverter.ToInt32(array, index);
            index += 4;
        }

        lockFill = System.BitConverter.ToBoolean(array, index);
        index++;
        return index;

    }

}
