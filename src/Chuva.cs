/*
 * Drives a rain event. When iniciaChuva turns true, Update starts one chuva coroutine that dims
 * ambient light, fades in a looping rain sound and ramps particle emission to a random rate. It
 * then hands off to FimDaChuva, which waits for iniciaChuva to turn false and reverses the sound
 * and emission. A storm started through IniciaTempestade spawns lightning and thunder sounds on
 * timers until FimDaChuva clears TempestadeON. iniciou blocks a second start until the rain has
 * fully ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Chuva : MonoBehaviour
{
    public bool iniciaChuva;

    bool iniciou;
    [Header("Chuva Forte?")]
    public bool forte;

    [Header(" ")]
    public ParticleSystem _Chuva;
    public GameObject Light_Trovao;
    [Header("Sons")]
    public AudioClip Chuva_Audio;
    public AudioClip[] Relampagos;
    public AudioClip[] Raios;
    [Header(" ")]

    public Material[] Materials;

    DayManager dayManager;
    bool TempestadeON;

    CameraWallPass cam;
    Transform _camera;

    AudioSource rainSrc;

	// Use this for initialization
	void Start () {
        dayManager = FindObjectOfType<DayManager>();
        cam = FindObjectOfType<CameraWallPass>();
        _camera = Camera.main.transform;
    }
	
	// Update is called once per frame
	void Update () {
        if (iniciaChuva)
        {
            // iniciou is set even when the particles are already playing, so no new start happens
            // until FimDaChuva resets it.
            if (!iniciou)
            {
                if (!_Chuva.isPlaying)
                {
                    StartCoroutine(chuva());
                }

                iniciou = true;
            }
        }
    }

    IEnumerator chuva()
    {
        float ambientLimit = 0.5f;
        if (forte)
        {
            ambientLimit = 0.5f;
        }

        float ambient = RenderSettings.ambientIntensity;
        // Intensity drops by 1/20 per second, so starting from 1 it reaches 0.5 after about 10
        // seconds.
        while (ambient > ambientLimit)
        {
            RenderSettings.ambientIntensity = ambient;
            ambient -= Time.deltaTime / 20.0f;
            yield return null;
        }
        
        // The rain sound object sits at the lightning light's position and starts silent; somChuva
        // then raises its volume.
        GameObject events = new GameObject("Rain SFX");
        events.transform.position = Light_Trovao.transform.position;

        AudioSource _as = events.AddComponent<AudioSource>();
        rainSrc = _as;
        _as.playOnAwake = false;
        _as.loop = false;
        _as.volume = 0;

        _as.clip = Chuva_Audio;
        _as.loop = true;
        _as.Play();

        StartCoroutine(somChuva(true, _as));

        var emission = _Chuva.emission;

        emission.rate = 0;
        _Chuva.Play();

        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
        // At 50 per second, the ramp to a rate between 500 and 750 takes 10 to 15 seconds.
        float targetRate = UnityEngine.Random.Range(500f, 750f);

        Debug.Log("Intencidade da chuva: " + targetRate);

        float currRate = 0;
        while (currRate < targetRate)
        {
            emission.rate = currRate;

            currRate += Time.deltaTime * 50;
            yield return null;
        }

        StartCoroutine(FimDaChuva(_as, targetRate, emission));
    }

    public IEnumerator FimDaChuva(AudioSource source, float intensidadeChuva, ParticleSystem.EmissionModule emission)
    {
        // Polls every frame until something clears iniciaChuva.
        while (iniciaChuva)
        {
            yield return null;
        }

        StartCoroutine(somChuva(false, source));

        float rate = intensidadeChuva;
        
        while (rate > 0)
        {
            emission.rate = rate;

            rate -= Time.deltaTime * 50;

            yield return null;
        }

        // Ending the rain also ends any storm loop. Clearing iniciou lets Update start rain again.
        TempestadeON = false;
        _Chuva.Stop();

        iniciou = false;

        yield return null;
    }

    IEnumerator somChuva(bool start, AudioSource src)
    {
        if (start)
        {
            float Vol = 0;
            // Volume rises by 1/40 per second, so reaching 0.4 takes about 16 seconds. The
            // fade-out uses the same rate starting from the current volume, then destroys the
            // sound object.
            while (Vol < 0.4f)
            {
                src.volume = Vol;

                Vol += Time.deltaTime / 40.0f;
                yield return null;
            }

            rainSrc = src;
        }
        else
        {
            rainSrc = null;

            float Vol = src.volume;
            while (src.volume > 0)
            {
                src.volume = Vol;

                Vol -= Time.deltaTime / 40.0f;

                yield return null;
            }

            src.Stop();

            Destroy(src.gameObject);
        }
    }

    public void IniciaTempestade(int relampagosHora, int raios2Horas)
    {
        TempestadeON = true;
        StartCoroutine(Tempestade(relampagosHora, raios2Horas));
        
    }

    /// <summary>
    /// When relampago is true, this plays a Relampagos clip only. When it is false, it moves the
    /// light to a random x and z between 0 and 999, flashes it for 0.1 s and swaps in a Raios clip.
    /// The audio object is placed before the light moves, so the sound stays at the light's
    /// previous spot.
    /// </summary>
    IEnumerator Raio(bool relampago)
    {
        GameObject Events = new GameObject("Audio");
        Events.transform.position = Light_Trovao.transform.position;

        AudioSource _as = Events.AddComponent<AudioSource>();
        _as.playOnAwake = false;
        _as.loop = false;
        _as.minDistance = 800;
        _as.maxDistance = 10000;

        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
        _as.clip = Relampagos[UnityEngine.Random.Range(0, Relampagos.Length)];

        if (!relampago)
        {
            UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
            Light_Trovao.transform.position = new Vector3(UnityEngine.Random.Range(0, 1000), Light_Trovao.transform.position.y, UnityEngine.Random.Range(0, 1000));
            Light_Trovao.SetActive(true);

            yield return new WaitForSeconds(0.1f);

            Light_Trovao.SetActive(false);

            UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
            _as.clip = Raios[UnityEngine.Random.Range(0, Raios.Length)];
        }

        yield return new WaitForSeconds(0.1f);

        _as.Play();
        while (_as.isPlaying)
            yield return null;
        Destroy(Events);

        yield return null;
    }

    IEnumerator Tempestade(int relampagosHora, int raiosHora)
    {
        float tempoRelampagosSeg = 0;
        float tempoRaiosSeg = 0;
        float relampagosSeg = 0;
        float raiosSeg = 0;

        // Counts become intervals by integer division, e.g. a count of 7 gives 60 / 7 = 8 seconds.
        // A count of 0 leaves the interval at 0, which disables that kind of event.
        if (raiosHora != 0)
            raiosSeg = 60 / raiosHora;
        if (relampagosHora != 0)
            relampagosSeg = 60 / relampagosHora;

        while (TempestadeON)
        {
            if (tempoRelampagosSeg >= relampagosSeg && relampagosSeg != 0)
            {
                StartCoroutine(Raio(true));

                tempoRelampagosSeg = 0;
            }

            if (tempoRaiosSeg >= raiosSeg && raiosSeg != 0)
            {
                StartCoroutine(Raio(false));

                tempoRaiosSeg = 0;
            }
                
            tempoRelampagosSeg += Time.deltaTime;
            tempoRaiosSeg += Time.deltaTime;

            yield return null;
        }
    }

    private void OnApplicationQuit()
    {
        // Sets the listed materials' _Glossiness and _Metallic to 0 and restores ambient intensity
        // to 1, undoing the dimming from chuva.
        foreach (Material mat in Materials)
        {
            mat.SetFloat("_Glossiness", 0);
            mat.SetFloat("_Metallic", 0);          
        }
        RenderSettings.ambientIntensity = 1;
    }
}
