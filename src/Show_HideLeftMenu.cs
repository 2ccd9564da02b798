/*
 * Slides a set of menu buttons into and out of a masked area when the menu button is pressed,
 * while spinning an arrow image. Start stores each button's world position and reparents it under
 * the mask. MenuButton then starts one move coroutine per button plus a rotation, and a lock
 * blocks new presses until the moves finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Show_HideLeftMenu : MonoBehaviour
{

    private Vector3[] OriginalPos;

    public Transform imageToRotate;
    public Transform[] Objects;
    private bool isHidden = false;
    private bool locked = false;
    public VerticalLayoutGroup lgroup;
    public Transform mask;


    // Use this for initialization
    void Start()
    {
        OriginalPos = new Vector3[Objects.Length];
        for (int i = 0; i < Objects.Length; i++)
        {
            OriginalPos[i] = Objects[i].position;
        }

        foreach (Transform o in Objects)
        {
            o.SetParent(mask);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// p advances 3 per second, so the spin lasts about a third of a second. It turns +180 degrees
    /// when showing and -180 when hiding, then snaps back to zero.
    /// </summary>
    IEnumerator Rotate(bool h)
    {
        float p = 0f;
        while (p < 1f)
        {
            if (h)
            {
                imageToRotate.rotation = Quaternion.Euler(new Vector3(0f, 0f, p * 180f));
            }
            else
            {
                imageToRotate.rotation = Quaternion.Euler(new Vector3(0f, 0f, p * -180f));
            }
            yield return null;
            p += Time.deltaTime * 3f;
        }
        imageToRotate.rotation = Quaternion.Euler(new Vector3(0f, 0f, 00f));
        yield return null;
    }

    /// <summary>
    /// Each frame lerps from the current position by a rising t, easing out over about one second.
    /// Showing activates the button before the move, and hiding deactivates it on arrival.
    /// </summary>
    IEnumerator MoveButton(Transform btn, Vector3 Pos, bool retract)
    {
        if (!retract)
        {
            btn.gameObject.SetActive(true);
        }
        float t = 0f;
        while (t < 1)
        {
            btn.transform.position = Vector3.Lerp(btn.position, Pos, t);
            yield return null;
            t += Time.deltaTime;
        }
        btn.transform.position = Pos;
        if (retract)
        {
            btn.gameObject.SetActive(false);
        }
        yield return null;
    }

    IEnumerator wait()
    {
        // Slightly longer than the one-second move, so the next press starts only after every
        // button has arrived.
        yield return new WaitForSeconds(1.01f);
        locked = false;
    }

    public void MenuButton()
    {
        if (!locked)
        {
            locked = true;

            if (isHidden)
            {
                StartCoroutine(Rotate(true));
                for (int i = 0; i < Objects.Length; i++)
                {
                    StartCoroutine(MoveButton(Objects[i], OriginalPos[i], false));
                }
            }
            else
            {
                StartCoroutine(Rotate(false));
                foreach (Transform b in Objects)
                {
                    // Hiding collapses every button onto this object's position.
                    StartCoroutine(MoveButton(b, transform.position, true));
                }
            }

            StartCoroutine(wait());

            isHidden = !isHidden;
        }
    }
}
