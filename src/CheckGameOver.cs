/*
 * Detects when the player can no longer progress and runs the game-over screen, which offers a
 * one-time continue or a full restart. Check reads the global money and building list, and when
 * the thresholds fail it finds the scene's CheckGameOver and calls GameOver. The static chance
 * flag, loaded from PlayerPrefs by DeleteOnStartup, decides whether continuing is offered.
 * Spending the chance or restarting is written back to PlayerPrefs so it survives the scene
 * reload.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class CheckGameOver : MonoBehaviour
{

    public Button continuar, reiniciar;
    public Text textoContinuar;
    public GameObject janelaChanceGasta;
    public GameObject janelaGameOver;
    public Color continuarColor, reiniciarColor;

    /// <summary>
    /// Rows are chosen by the language index in GameOver (0 Portuguese, 1 Chinese, 2 Spanish).
    /// Column 0 is the text shown while the continue chance remains, and column 1 is shown once it
    /// is spent.
    /// </summary>
    private static string[,] translate = new string[3, 2]{
        {"Não fique triste, você ainda tem 1 chance de continuar o jogo sem perder seu progresso.",
    "Parece que não é a primeira vez que você ve esta tela, agora não tem volta." },
    {"别难过，你还有1次机会继续游戏且不失去进度。","这似乎不是你第一次看到这个场景了，现在没有回头路了。"},
    {"No te quedes triste, todavía tienes 1 chance de continuar el juego sin perder tu progreso.",
    "Parece que no es la primera vez que usted ve esta pantalla, ahora no tiene vuelta."}};

    void Start()
    {

        Check();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void GameOver()
    {
        // Any language other than Portuguese or Spanish falls back to row 1.
        int lang = 1;
        if (GameManager.language == SystemLanguage.Portuguese)
            lang = 0;
        else if (GameManager.language == SystemLanguage.Spanish)
            lang = 2;

        Debug.Log("Lang: " + lang);

        if (chance)
        {
            textoContinuar.text = translate[lang, 0];
            textoContinuar.color = continuarColor;
        }
        else
        {
            textoContinuar.text = translate[lang, 1];
            textoContinuar.color = reiniciarColor;
        }

        continuar.interactable = chance;

        // Listeners are replaced on every call, so repeated game-overs run each handler once.
        reiniciar.onClick.RemoveAllListeners();
        reiniciar.onClick.AddListener(delegate
        {

            // GameOver=1 marks the reload as a restart for DeleteOnStartup, and GameOverLife=1
            // gives the new game its continue chance back.
            PlayerPrefs.SetInt("GameOver", 1);
            PlayerPrefs.SetInt("GameOverLife", 1);
            PlayerPrefs.Save();

            for (int i = 0, j = SceneManager.sceneCount; i < j; i++)
            {
                SceneManager.UnloadSceneAsync(SceneManager.GetSceneAt(i));
            }

            GameManagerClasses.ResetStaticVar();
            GameManager.CurrentMapIndex = -1;
            SceneManager.LoadScene(0);
        });

        continuar.onClick.RemoveAllListeners();
        continuar.onClick.AddListener(delegate
        {
            // Continuing turns the chance off both in PlayerPrefs and in memory, so the next game
            // over in this or a later session only offers restart.
            PlayerPrefs.SetInt("GameOverLife", 0);
            PlayerPrefs.Save();
            chance = false;
            GameManagerClasses.AddMoney(50000f);

            janelaChanceGasta.SetActive(true);
            janelaGameOver.SetActive(false);
        });

        janelaChanceGasta.SetActive(false);
        janelaGameOver.SetActive(true);
        GetComponent<Image>().enabled = true;
    }

    /// <summary>
    /// Nothing is checked while money is at least 18000. Otherwise total is the two centrals' extra
    /// energy plus money; with no technology buildings the game ends below 15000, and with no
    /// producers it ends below 3000. Example: money 10000 and centrals with 2000 and 1000 give
    /// 13000, so a map without technology ends.
    /// </summary>
    public static void Check()
    {
        //Se não for possível se construir mais nada com o valor atual
        if (GameManager.Money < 18000f)
        {
            try
            {
                // Sized for two centrals; any exception in the scan or the sum is caught below and
                // ends the check without a game over.
                ElectricCentral[] centrals = new ElectricCentral[2];

                int centralCount = 0;

                int numGenTotal = 0;
                int numTecTotal = 0;
                int i;
                for (i = 0; i < GameManager.GameBuildings.Count; i++)
                {
                    // Producers match by type or subclass, while technologies and centrals must
                    // match the exact type.
                    if (GameManagerClasses.IsEqualOrSubClass(GameManager.GameBuildings[i], typeof(GenericEnergyProducer)))
                    {
                        numGenTotal++;
                    }
                    else if (GameManager.GameBuildings[i].GetType() == typeof(GenericEnergyTechnology))
                    {
                        numTecTotal++;
                    }
                    else if (GameManager.GameBuildings[i].GetType() == typeof(ElectricCentral))
                    {
                        centrals[centralCount] = (ElectricCentral)GameManager.GameBuildings[i];

                        centralCount++;
                    }
                }

                float TotalEnergy = centrals[0].GetExtraEnergy() + centrals[1].GetExtraEnergy() + GameManager.Money;

                if (numTecTotal == 0 && TotalEnergy < 15000f)
                {
                    FindObjectOfType<CheckGameOver>().GameOver();
                }
                else if (numGenTotal == 0 && TotalEnergy < 3000f)
                {
                    FindObjectOfType<CheckGameOver>().GameOver();
                }
            }
            catch { return; }
        }
    }

    private static bool chance = true;
    /// <summary>
    /// Reads the saved chance into the static flag, then reports and clears the restart marker, so
    /// it returns true only once per restart.
    /// </summary>
    public static bool DeleteOnStartup(){
        chance = PlayerPrefs.GetInt("GameOverLife", 1) == 1;
        if (PlayerPrefs.GetInt("GameOver", 0) == 1){
            PlayerPrefs.SetInt("GameOver", 0);
            PlayerPrefs.Save();
            return true;
        }
        return false;
    }
}
