/*
 * Runs a day/night and fog cycle on the object that carries the sun Light. A coroutine turns the
 * sun from DayManager.horario at a fixed rate. Anoitecer and Amanhecer start coroutines that ramp
 * ambient intensity, drive the star particle system and cross-fade looping bird or cricket audio
 * while rain is not playing. Fog is brought in and out by ramping RenderSettings.fogDensity and
 * fading a sky image's alpha. Start must run first to fetch DayManager, Chuva and the Light, and
 * several coroutines may write the shared RenderSettings and AudioSource at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CicloDiaNoite : MonoBehaviour
{
    Light sol;

    DayManager DayManager;
    Chuva chuva;

    public ParticleSystem estrelas;
    public Image skyFogImage;
    public Camera renderCameraColor;
    /// <summary>
    /// Static, so it is shared by every instance; a value of zero makes the sun update every frame.
    /// </summary>
    public static float sunUpdateRateInSec = 2f;
    public AudioClip birdsDayTime, cricketsNightTime;
    AudioSource audioSource;

    /// <summary>
    /// Seconds the paused stars have held; AtivaEstrelas counts it up and ButtonSkipTime sets it to
    /// 10 to end the hold.
    /// </summary>
    float starHoldTime;

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Waits until loading ends, then creates audio only if none exists yet, passing !noite so
    /// daytime picks the birds clip.
    /// </summary>
    IEnumerator CheckLoad()
    {
        while(LoadGame.LoadingGame)
        {
            yield return null;
        }

        if(audioSource == null)
            StartUpAudio(!DayManager.noite);
    }

    #region Botão Avanço

    public void ButtonSkipTime()
    {
        DayManager.horario += 3;

        // Only while the hold is counting; after the hold it is already at or above 10, so setting
        // 10 changes nothing.
        if (starHoldTime > 0)
        {
            starHoldTime = 10f;
        }

        // At night a skip jumps star playback 10 s ahead but clamps at 30, the point where the
        // night stars pause; for example, 25 becomes 30.
        if (estrelas.time >= 1 && (DayManager.noite))
        {
            estrelas.time = Mathf.Clamp(estrelas.time + 10, 0, 30);
            
        }

        // By day a skip jumps toward the end at 59 and stops the stars there; for example, 52 is
        // clamped to 59 and Stop is called.
        if (estrelas.time > 29 && (!DayManager.noite))
        {
            estrelas.time = Mathf.Clamp(estrelas.time + 10, 0, 59);

            if (estrelas.time >= 59)
            {
                estrelas.Stop();
            }
        }
    }

    #endregion

    IEnumerator rotacaoSol()
    {
        while(true)
        {
            // Pitch is horario * 0.25 - 100, so horario 0 gives -100 degrees and horario 400 gives
            // 0.
            sol.transform.eulerAngles = new Vector3((DayManager.horario * 0.25f) - 100, 0);

            if(sunUpdateRateInSec == 0)
                yield return null;
            else
                yield return new WaitForSeconds(sunUpdateRateInSec);
        }
    }

    /// <summary>
    /// The night path plays 0.5 s, holds 10 s, then plays to 30 s. The day path jumps to 30 s and
    /// plays the rest.
    /// </summary>
    public IEnumerator AtivaEstrelas(bool ativa)
    {
        if (ativa)
        {
            estrelas.Play();

            yield return new WaitForSeconds(0.5f);

            estrelas.Pause();
            starHoldTime = 0;

            // Stars play for 0.5 s, then hold for 10 s before continuing. ButtonSkipTime sets
            // starHoldTime to 10 to end this wait early.
            while (starHoldTime < 10)
            {
                yield return null;

                starHoldTime += Time.deltaTime;
            }
            estrelas.Play();

            // Pauses at 30 s only if it is still night, so stars started earlier keep playing once
            // day has come.
            while (estrelas.time < 30)
            {
                yield return null;
            }

            if ((DayManager.noite))
            {
                estrelas.Pause();
            }

            yield return null;
        }

        else
        {
            estrelas.time = 30;
            estrelas.Play();

            yield return null;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        DayManager = GetComponent<DayManager>();
        chuva = FindObjectOfType<Chuva>();
        sol = GetComponent<Light>();
        StartCoroutine(rotacaoSol());
        StartCoroutine(CheckLoad());
    }

    #region Noite e Dia

    public void Anoitecer()
    {
        if (!RenderSettings.fog)
        {
            // The black background is set only without fog, so an active fog keeps its white
            // background.
            renderCameraColor.backgroundColor = new Color(0, 0, 0, 0);
        }
        StartCoroutine(AtivaEstrelas(true));

        StartCoroutine(noite());

        // While rain plays, the ambient clip is left unchanged.
        if (!chuva._Chuva.isPlaying)
        {
            StartCoroutine(AudioChange(audioSource, cricketsNightTime));
        }
    }

    public void Amanhecer()
    {
        renderCameraColor.backgroundColor = new Color(1, 1, 1, 0);

        StartCoroutine(AtivaEstrelas(false));

        StartCoroutine(dia());

        if (!chuva._Chuva.isPlaying)
        {
            StartCoroutine(AudioChange(audioSource, birdsDayTime));
        }
    }

    #endregion

    #region Neblina controlador

    public void IniciaNeblina()
    {
        renderCameraColor.backgroundColor = new Color(1, 1, 1, 0);

        StartCoroutine(neblinaOn());
    }

    public void FimNeblina()
    {
        renderCameraColor.backgroundColor = new Color(1, 1, 1, 0);

        StartCoroutine(neblinaOff());
    }

    #endregion

    #region IENUMERATORS NEBLINA
    IEnumerator neblinaOn()
    {
        RenderSettings.fogColor = Color.white;
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.ExponentialSquared;
        StartCoroutine(SkyFog(true));

        float poder_neblina = Random.Range(0.004f, 0.015f);

        Debug.Log("Densidade da Neblina: " + poder_neblina);

        float FogDensidade = RenderSettings.fogDensity;

        // Density rises by deltaTime/4000 per frame, 0.00025 per second: 0 to 0.004 takes 16 s and
        // 0 to 0.015 takes 60 s. If density already meets the target, the loop is skipped.
        while (FogDensidade < poder_neblina)
        {
            RenderSettings.fogDensity = FogDensidade;
            FogDensidade += Time.deltaTime / 4000;

            yield return null;

        }
        // May overshoot the target by one frame's step.
        RenderSettings.fogDensity = FogDensidade;
    }

    IEnumerator SkyFog(bool on)
    {
        if(on)
        {
            float alpha = skyFogImage.color.a;
            // Alpha rises 0.2 per second, so 0 to 1 takes about 5 s.
            while (alpha < 1)
            {
                skyFogImage.color = new Color(1, 1, 1, alpha);

                yield return null;

                alpha += Time.deltaTime / 5;
            }
        }

        else
        {
            float alpha = skyFogImage.color.a;
            while (alpha > 0)
            {
                skyFogImage.color = new Color(1, 1, 1, alpha);

                yield return null;

                alpha -= Time.deltaTime / 5;
            }
        }

        yield return null;
    }

    IEnumerator neblinaOff()
    {
        float FogDensidade = RenderSettings.fogDensity;

        while (FogDensidade > 0)
        {
            RenderSettings.fogDensity = FogDensidade;
            FogDensidade -= Time.deltaTime / 4000;

            yield return null;

        }
        // The sky image fades only after density has reached zero.
        StartCoroutine(SkyFog(false));

        RenderSettings.fogDensity = 0;
        RenderSettings.fog = false;
    }
   
    IEnumerator dia()
    {
        float alvoAmb = 1;

        // Heavy rain caps daytime ambient light at 0.55.
        if(chuva.iniciaChuva && chuva.forte)
        {
            alvoAmb = 0.55f;
        }

        float luzAmb = RenderSettings.ambientIntensity;

        // Rises 0.1 per second, so 0 to 1 takes 10 s. If it is already at or above the target,
        // nothing changes.
        while (luzAmb < alvoAmb)
        {
            RenderSettings.ambientIntensity = luzAmb;

            yield return null;

            luzAmb += Time.deltaTime / 10;
        }

        yield return null;
    }
        
    IEnumerator noite()
    {

        float luzAmb = RenderSettings.ambientIntensity;

        while (luzAmb > 0)
        {
            RenderSettings.ambientIntensity = luzAmb;

            yield return null;

            luzAmb -= Time.deltaTime / 10;
        }

        yield return null;
    }

    #endregion

    #region AUDIO CONTROLLER

    /// <summary>
    /// A null source is replaced by newly created day audio. The fade always starts at 0 and lasts
    /// 20 s.
    /// </summary>
    IEnumerator AudioFadeIn(AudioSource source)
    {
        if(source == null)
        {
            StartUpAudio(true);
            source = audioSource;
        }

        float volume = 0;
        while(volume < 1)
        {
            source.volume = volume;
            volume += Time.deltaTime/20;

            yield return null;
        }
    }

    IEnumerator AudioFadeOut(AudioSource source)
    {
        if (source == null)
        {
            StartUpAudio(true);
            source = audioSource;
        }

        // Always starts from full volume rather than the current one, and lasts 20 s.
        float volume = 1;
        while (volume > 0)
        {
            source.volume = volume;
            volume -= Time.deltaTime / 20;

            yield return null;
        }
        source.volume = 0;
    }

    IEnumerator AudioChange(AudioSource source, AudioClip clip)
    {
        StartCoroutine(AudioFadeOut(source));
        // A missing source was just created by the fade-out, which runs up to its first yield at once.
        if (source == null)
            source = audioSource;
        // Waits for AudioFadeOut's final write of exactly 0 before swapping the clip.
        while (source.volume > 0)
        {
            yield return null;
        }

        source.Stop();
        source.clip = clip;
        source.Play();
        StartCoroutine(AudioFadeIn(source));
    }

    public void StopAudio()
    {
        StartCoroutine(AudioFadeOut(audioSource));
    }

    /// <summary>
    /// Each call adds another AudioSource, and the field then points to the newest one.
    /// </summary>
    public void StartUpAudio(bool dayTime)
    {
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.loop = true;
        audioSource.volume = 1;
        if(dayTime && !chuva.iniciaChuva && !chuva._Chuva.isPlaying)
        {
            audioSource.clip = birdsDayTime;
        }
        else if(!dayTime && !chuva.iniciaChuva && !chuva._Chuva.isPlaying)
        {
            audioSource.clip = cricketsNightTime;
        }

        else
        {
            // While rain is starting or playing, the source still plays, but silently.
            audioSource.volume = 0;
        }

        audioSource.Play();
    }

    #endregion
}
