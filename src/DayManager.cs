/*
 * Runs the in-game clock, the day/night and fog switches, and a daily random rain forecast, and
 * saves and restores that state as bytes. Update advances `horario` in minutes each frame, and
 * DayMan turns it into hours. On each hour it calls CicloDiaNoite for dawn, dusk and fog, and at
 * midnight it rolls a new PrevisaoTempo. PrevisaoTempo may choose a rain window, wakes the storm
 * two hours early through Chuva, then hands off to IniciaChuva. IniciaChuva holds the rain until
 * the end hour. GetDataToSave and LoadSavedData share one fixed byte layout, so their order must
 * stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DayManager : MonoBehaviour {

    /// <summary>
    /// Kept as the opposite of `noite`; DayMan and LoadSavedData set the two together.
    /// </summary>
    [HideInInspector]public bool _dia = true;

    /// <summary>
    /// Assigned in Awake, so the last DayManager to wake is the one other code reaches.
    /// </summary>
    public static DayManager instance;

    [Header("Icones clima")]
    public Sprite sprite_sol;
    public Sprite sprite_chuva;
    public Sprite sprite_tempestade;
    public Image Icone_Tempo;

    [Header("  ")]
    public int dia = 1;
    /// <summary>
    /// Minutes since midnight; DayMan divides by 60, so 360 starts the game at hour 6.
    /// </summary>
    public float horario = 360;

    /// <summary>
    /// Hours of pending or current rain: 0 before any rain and -1 after one ends. LoadSavedData
    /// resumes rain only when it is above 0.
    /// </summary>
    private int duracaoChuva;
    private int horarioInicio;
    /// <summary>
    /// Above 4 picks the storm icon; it is passed with raios2Horas to chuva.IniciaTempestade.
    /// </summary>
    private int relampagosHora;
    private int raios2Horas;

    /// <summary>
    /// Prefix that pads single-digit hours on the clock display.
    /// </summary>
    string zero = "0";
    [Header("  ")]
    public Text _DisplayDias;
    public Text _DisplayHorario;
    public Text _DisplayPrevisaoTempo;
    /// <summary>
    /// True while fog is on, so DayMan clears it at 08:00 and restores it at 03:00 only once each.
    /// </summary>
    bool neblina = true;

    public GameObject ObjChuva;

    public bool noite;
    Chuva chuva;
    CicloDiaNoite diaNoite;

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start ()
    {
        // -1 is Unity's SleepTimeout.NeverSleep, which keeps the device screen awake.
        Screen.sleepTimeout = -1;

        try
        {
            // If ObjChuva is missing, only a warning is logged and `chuva` stays null.
            chuva = ObjChuva.GetComponent<Chuva>();
        }
        catch //evitando bugs.. obj sendo recriado no sistema de load
        {
            Debug.LogWarning("Objeto chuva faltando");
        }
        
        diaNoite = GetComponent<CicloDiaNoite>();
        StartCoroutine(PrevisaoTempo());

        try
        {
            _DisplayDias.text = "Day " + dia.ToString();
        }
        catch 
        {
            
        }

    }
	
	// Update is called once per frame
	void Update ()
    {
        //atualiza as horas
        horario += Time.deltaTime * 5;

        // `horario` grows 5 minutes per real second, so a 1440-minute day lasts 288 seconds.
        DayMan();
    }

    /// <summary>
    /// Bools take 1 byte and ints and floats 4 bytes each, 50 bytes in all, in the exact order
    /// LoadSavedData reads them.
    /// </summary>
    public byte[] GetDataToSave() //pegando tods valores e armazenando em bytes
    {
        var lista = new List<byte>();

        lista.AddRange(BitConverter.GetBytes(noite));
        lista.AddRange(BitConverter.GetBytes(_dia));
        lista.AddRange(BitConverter.GetBytes(horario));
        lista.AddRange(BitConverter.GetBytes(dia));
        //clima
        lista.AddRange(BitConverter.GetBytes(duracaoChuva));
        lista.AddRange(BitConverter.GetBytes(horarioInicio));
        lista.AddRange(BitConverter.GetBytes(relampagosHora));
        lista.AddRange(BitConverter.GetBytes(raios2Horas));
        lista.AddRange(BitConverter.GetBytes(RenderSettings.ambientIntensity));
        lista.AddRange(BitConverter.GetBytes(RenderSettings.fog));
        lista.AddRange(BitConverter.GetBytes(RenderSettings.fogDensity));
        lista.AddRange(BitConverter.GetBytes(diaNoite.skyFogImage.color.a));
        // Only whether the red channel is at least 0.6 is kept; loading turns it back into a pure
        // white or black background.
        lista.AddRange(BitConverter.GetBytes(diaNoite.renderCameraColor.backgroundColor.r >= 0.6f));//min é 0.4, maximo é 0.8
        lista.AddRange(BitConverter.GetBytes(diaNoite.estrelas.isPlaying));
        lista.AddRange(BitConverter.GetBytes(diaNoite.estrelas.time));
        lista.AddRange(BitConverter.GetBytes(chuva._Chuva.isPlaying));
        lista.AddRange(BitConverter.GetBytes(chuva._Chuva.time));

        return lista.ToArray();
    }

    /// <summary>
    /// Reads the 50-byte block starting at `index` and applies it to the clock, lighting, stars and
    /// rain. It returns `index + 50` so the caller can go on reading whatever follows.
    /// </summary>
    public int LoadSavedData(byte[] array, int index)//pegando byte e atribuindo as variaveis
    {
        noite = BitConverter.ToBoolean(array, index);
        index++;
        _dia = BitConverter.ToBoolean(array, index);
        index++;
        horario = BitConverter.ToSingle(array, index);
        index += 4;
        dia = BitConverter.ToInt32(array, index);
        index += 4;
        _DisplayDias.text = "Day " + dia;
        duracaoChuva = BitConverter.ToInt32(array, index);
        index += 4;
        horarioInicio = BitConverter.ToInt32(array, index);
        index += 4;
        relampagosHora = BitConverter.ToInt32(array, index);
        index += 4;
        raios2Horas = BitConverter.ToInt32(array, index);
        index += 4;
        RenderSettings.ambientIntensity = BitConverter.ToSingle(array, index);
        index += 4;
        RenderSettings.fog = BitConverter.ToBoolean(array, index);
        index++;
        // Fog colour and mode are not saved, so fixed values are set before the saved density.
        RenderSettings.fogColor = Color.white;
        RenderSettings.fogMode = FogMode.ExponentialSquared;
        RenderSettings.fogDensity = BitConverter.ToSingle(array, index);
        index += 4;
        diaNoite.skyFogImage.color = new Color(1, 1, 1, BitConverter.ToSingle(array, index));
        index += 4;
        if (!BitConverter.ToBoolean(array, index)) //aumentando os valores
        {
            diaNoite.renderCameraColor.backgroundColor = new Color(0, 0, 0, 0);
        }
        else
        {

            diaNoite.renderCameraColor.backgroundColor = new Color(1, 1, 1, 0);
        }
        index++;
        bool estrelas = BitConverter.ToBoolean(array, index);
        index++;
        diaNoite.estrelas.time = BitConverter.ToSingle(array, index);
        index += 4;

        // If the stars were playing at 31 s or later, AtivaEstrelas(false) is started. If they
        // were stopped at 30 s or earlier, they are played and paused again after 0.5 s at the
        // restored time.
        if(estrelas)
        {
            if(diaNoite.estrelas.time >= 31)
                StartCoroutine(diaNoite.AtivaEstrelas(false));
        }
        else
        {
            if(diaNoite.estrelas.time <= 30)
            {
                diaNoite.estrelas.Play();
                StartCoroutine(GameManagerClasses.WaitThenDo(0.5f, () => { diaNoite.estrelas.Pause(); }));
            }
        }
       
        //valores chuva
        bool chovendo = BitConverter.ToBoolean(array, index);
        index++;
        chuva._Chuva.time = BitConverter.ToSingle(array, index);
        index += 4;
        // Rebuilds running rain: 750 particles per second and a new looping "Rain SFX" source at
        // the thunder light. Both are handed to chuva.FimDaChuva.
        if (chovendo) //copiando valores chuva                 apenas chuva
        {
            chuva._Chuva.Play();
            var emission = chuva._Chuva.emission;
            emission.rate = 750;

            GameObject objSom = new GameObject("Rain SFX");
            objSom.transform.position = chuva.Light_Trovao.transform.position;
            AudioSource audioSource = objSom.AddComponent<AudioSource>();

            audioSource.playOnAwake = false;
            audioSource.loop = false;
            audioSource.volume = 0.4f;

            audioSource.clip = chuva.Chuva_Audio;
            audioSource.loop = true;
            audioSource.Play();
            chuva.iniciaChuva = true;
            chuva.StartCoroutine(chuva.FimDaChuva(audioSource, 750, emission));

        }

        // IniciaChuva is restarted with the saved start hour, so the end hour comes out the same
        // as before saving.
        if (duracaoChuva > 0) //tem que add a duração
        {
            if (relampagosHora > 4)
                Icone_Tempo.sprite = sprite_tempestade;
            else
                Icone_Tempo.sprite = sprite_chuva;
            chuva.IniciaTempestade(relampagosHora, raios2Horas);
            StartCoroutine(IniciaChuva(duracaoChuva, horarioInicio));
        }

        diaNoite.StartUpAudio(!noite);

        return index; //precisa para saber que quantos dados foram carregados
    }


    public void DayMan()
    {
        // E.g. `horario` 1234.7 becomes 1234, which gives 20 h and 34 min.
        int horas = (int)horario / 60;
        int minutos = (int)horario % 60;

        // Reaching 1440 minutes resets the clock to 0, so any fraction past midnight is dropped.
        if (horas == 24)
        {
            horario = 0;
            dia++;
            _DisplayDias.text = "Day " + dia.ToString();
            StartCoroutine(PrevisaoTempo());
        }

        // DayMan runs every frame for the whole hour, so each switch checks a flag to fire once.
        if (horas == 6 && noite)
        {
            noite = false;
            _dia = true;
            diaNoite.Amanhecer();
        }
        if (horas == 8 && neblina)
        {
            diaNoite.FimNeblina();   //tirando a neblina 2 horas dps de amanhecer
            neblina = false;
        }
        if (horas == 18 && !noite)
        {
            noite = true;
            _dia = false;
            diaNoite.Anoitecer();
        }
        if (horas == 3 && !neblina)
        {
            diaNoite.IniciaNeblina();
            neblina = true;
        }

        // A null prefix joins as empty: 7 h 5 min shows "07:05" and 10 h 5 min shows "10:05".
        if (horas > 9)
            zero = null;
        else
            zero = "0";

        {
            _DisplayHorario.text = zero + string.Format("{0}:{1:00}", horas, minutos);
        }
    }

    IEnumerator PrevisaoTempo()
    {
        // An int Range excludes the upper bound, so the shown chance is 0–99%.
        int prob = UnityEngine.Random.Range(0, 100);
        int roll;
        try
        {
            _DisplayPrevisaoTempo.text = prob.ToString() + "%";
        }
        catch //redundancia pq as vezes vai por aqui e aparentemente ta null, e as vezes por la em cima q testa horario. so pra evitar bugs
        {
        }

        yield return new WaitForSeconds(1); //tem q ter um pequeno delay pra ser realmente aleatorio 

        UnityEngine.Random.InitState(DateTime.Now.Millisecond); //mudando a seed do randomico

        roll = UnityEngine.Random.Range(0, 100);
        // With `<=`, a prob of 0 still rains when roll is 0, so the real chance is (prob+1)/100.
        if (roll <= prob)
        {
            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            // Start hour is from the current hour to 22, duration 3–11 hours, lightning 1–14 and
            // raios2Horas 0 or 1.
            int inicio = UnityEngine.Random.Range((int)horario / 60, 23);
            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            int duracao = UnityEngine.Random.Range(3, 12); //menos q 3 tem q ter uma chance de n acontecer nada pra ser credivel, mas vai ter 
            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            relampagosHora = UnityEngine.Random.Range(1, 15); //decidindo se vai ter trovao

            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
            raios2Horas = UnityEngine.Random.Range(0, 2);

            Debug.Log("Vai Chover HJ!! Horario: " + inicio.ToString() + " Duração: " + duracao.ToString());
            diaNoite.StopAudio();
            bool mudaParaTempestade = false;//flag

            // Waits frame by frame for the start hour and starts the storm once at `inicio - 2`.
            // If the start hour is the current hour, the loop is skipped.
            while ((int)horario / 60 != inicio) 
            {
                if ((int)horario / 60 == inicio - 2 && !mudaParaTempestade)// duas horas antes da chuva de fato começar, começa a aparecer o raio no distante
                {
                    if (relampagosHora > 4)
                        Icone_Tempo.sprite = sprite_tempestade;
                    else
                        Icone_Tempo.sprite = sprite_chuva;
                    chuva.IniciaTempestade(relampagosHora, raios2Horas);
                    mudaParaTempestade = true;
                }
                yield return null;
            }

            StartCoroutine(IniciaChuva(duracao, (int)horario / 60)); //inicia processo de chuva
        }
    }

    /// <summary>
    /// Stores the window in fields so GetDataToSave can capture it. It clears them to -1 and
    /// restores the sun icon when rain ends.
    /// </summary>
    IEnumerator IniciaChuva(int duracao, int horarioInicio)
    {
        //aumenta a nuvem devagarzinho e aumenta o numero de particular da chuva
        this.horarioInicio = horarioInicio;
        duracaoChuva = duracao;

        // Strength (6 or more hours is strong) is chosen only if rain isn't already marked as
        // started, as it is after LoadSavedData.
        if (!chuva.iniciaChuva)
        {
            if (duracao >= 6)
                chuva.forte = true;
            else
                chuva.forte = false;

            chuva.iniciaChuva = true;
        }
        int horarioFinal = horarioInicio + duracaoChuva;

        // The end hour wraps past midnight, e.g. start 20 plus 7 hours gives 27, which becomes 3.
        while ((int)horario / 60 != horarioFinal)
        {
            horarioFinal = horarioInicio + duracaoChuva;
            if (horarioFinal >= 24)
                horarioFinal -= 24;
            yield return null;
        }
        Icone_Tempo.sprite = sprite_sol;
        chuva.iniciaChuva = false;
        this.horarioInicio = -1;
        duracaoChuva = -1;
        yield return null;
    }
}
