/*
 * Keeps one global wind speed and direction in static fields for other scripts to read. Update
 * raises the speed floor once when rain starts, to 90 for strong rain and 20 otherwise. Outside
 * rain it rerolls with a floor of 5 every 40 seconds, and it rerolls the direction every 120
 * seconds.
 */
using UnityEngine;
using System;


public class WindControl : MonoBehaviour
{
    public static float windSpeed = 0;
    public static Vector3 windDirection = Vector3.zero;

    Chuva chuva;
    bool rainChange;

    float timeSpeed;
    float timeDirection;

    // Use this for initialization
    void Start ()
    {
        chuva = FindObjectOfType<Chuva>();
        ChangeWindSpeed(5);
        ChangeWindDirection();
    }
	
	// Update is called once per frame
	void Update ()
    {
        // `rainChange` latches so the rain speed is set once per rain and cleared when it stops.
        if(chuva._Chuva.isPlaying && !rainChange)
        {
            if (chuva.forte)
                ChangeWindSpeed(90);
            else
                ChangeWindSpeed(20);
            rainChange = true;
        }
        else if (!chuva._Chuva.isPlaying)
            rainChange = false;

        if(timeSpeed >= 40 && !rainChange)
        {
            ChangeWindSpeed(5);
            timeSpeed = 0;
        }

        if(timeDirection >= 120)
        {
            ChangeWindDirection();
            timeDirection = 0;
        }

        timeSpeed     += Time.deltaTime;
        timeDirection += Time.deltaTime;
    }

    void ChangeWindSpeed(float lowest)
    {
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
        // Only the 90 floor exceeds 70, giving a speed from 90 to 130; other floors roll up to
        // 100.
        if (lowest > 70)
            windSpeed = UnityEngine.Random.Range(lowest, 130);  //ultimo valor nao é tao alto pq ba funciona mais em leve velocidades/terremoto qnd a velocidade é mto alta
        else
            windSpeed = UnityEngine.Random.Range(lowest, 100);

    }

    void ChangeWindDirection()
    {
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
        // Each axis is drawn on its own from -180 to 180.
        windDirection.x = UnityEngine.Random.Range(-180.000f, 180.000f);
        windDirection.y = UnityEngine.Random.Range(-180.000f, 180.000f);
        windDirection.z = UnityEngine.Random.Range(-180.000f, 180.000f);
    }
}
