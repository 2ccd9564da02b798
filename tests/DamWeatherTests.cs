/*
 * Plays the map-2 dam and the day and weather systems forward in half-second steps and checks the
 * water, power, damage and sky they produce. DamOnMap2 boots, travels to map 2 and buys the dam,
 * and optionally a solar panel first, from the build menu. Weather pins the Chuva flags at every
 * step, so rain follows the test and not the forecast. The dam tests read RiverController's fill
 * and heights against the outflow slider. The clock test steps through up to 100 game days,
 * comparing DayManager, CicloDiaNoite, Chuva and WindControl with the rain forecast logged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using EnergyType = GameManager.EnergyType;
using BuildLevel = GameManager.BuildLevel;

// The dam and river; the day, weather and wind, through the game's world of example/GameScenes.
public class DamWeatherTests
{
    // Boots, travels to map 2 as the heliport does, and builds from the build menu: a solar panel where the screen's
    // centre meets the ground (when asked), then the dam, which stands across the river.
    static BarragemTechnology DamOnMap2(bool solarFirst)
    {
        TestGame.Boot();
        // loadGame is activated before TravelToMap is called on it; six seconds let the travel
        // finish before building.
        GameManager.loadGame.gameObject.SetActive(true);
        GameManager.loadGame.TravelToMap(2);
        EngineHost.Run(6);
        SO_UI_Root menu = TestGame.OpenBuildMenu(3, 100000);
        // Item 1 before item 7, each bought, stepped once, confirmed and given half a second.
        foreach (int item in solarFirst ? new[] { 1, 7 } : new[] { 7 })
        {
            menu.PurchaseItem(item);
            EngineHost.Step();
            menu.ConfirmCurrentPurchase();
            EngineHost.Run(0.5f);
        }
        return Object.FindObjectOfType<BarragemTechnology>();
    }

    // Holds the weather as the forecast would set it (DayManager.IniciaChuva), overruling the forecast of the day.
    static void Weather(Chuva rain, bool raining, bool heavy, float seconds)
    {
        // The flags are set again before every half-second step, so a forecast change lasts at
        // most one step. Time runs in 0.5 s steps, so 40 seconds gives 80 steps and 0.5 gives one.
        for (float t = 0; t < seconds; t += 0.5f)
        {
            rain.iniciaChuva = raining;
            rain.forte = heavy;
            EngineHost.Step(0.5f);
        }
    }

    static string[] Notifications() =>
        Object.FindObjectOfType<Notification>().notificationPool.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();

    [Fact]
    public void Dam_fills_with_rain_drains_by_its_slider_outflow_and_makes_power_by_wheels_and_fill()
    {
        BarragemTechnology dam = DamOnMap2(false);
        RiverController river = Object.FindObjectOfType<RiverController>();
        Chuva rain = Object.FindObjectOfType<Chuva>();
        Assert.Equal(2, GameManager.CurrentMapIndex);
        // A new dam starts at level 0 with one wheel.
        Assert.Equal(0, river.lvlBarragem);
        Assert.Equal(1, dam.GetWaterWheelAmount());

        // The tap opens UIBarragem; two seconds let it appear.
        Object.FindObjectOfType<TapOnObject>().handleTap(dam.transform);
        EngineHost.Run(2);
        UIBarragem panel = Object.FindObjectOfType<UIBarragem>();
        // Slider 1 reads "Closed" yet still gives a 0.1 outflow, with the falling water hidden.
        // Slider 0.75 reads "25%" for a 0.25 rate, so the shown percentage is 1 minus the slider.
        panel.controleVazao.value = 1;
        Assert.Equal("Closed", panel.vazaoText.text);
        Assert.Equal(0.1f, dam.GetWaterFlowRate());
        Assert.False(dam.waterFlow[0].gameObject.activeSelf);
        panel.controleVazao.value = 0.75f;
        Assert.Equal("25%", panel.vazaoText.text);
        Assert.Equal(0.25f, dam.GetWaterFlowRate(), 4);
        Assert.True(dam.waterFlow[0].gameObject.activeSelf);

        // Rain fills the reservoir and raises the river.
        Weather(rain, true, false, 40);
        float fill = river.GetCurrentBFill();
        // After 40 rainy seconds the fill must lie in 0.3 to 0.9, and the panel's percentage must
        // be within 2 points of it, e.g. 53 to 57 for a fill of 0.55.
        Assert.InRange(fill, 0.3f, 0.9f);
        Assert.InRange(int.Parse(panel.bFillText.text.TrimEnd('%')), fill * 100 - 2, fill * 100 + 2);
        Assert.True(river.aguaRio.localPosition.y > river.minHeight + 2);

        // Dry weather with the gate open: the reservoir drains by the outflow, which keeps the river up.
        panel.controleVazao.value = 0;
        Assert.Equal("Open", panel.vazaoText.text);
        // Dry half-second steps, at most 60, until the rain particles stop, so the drain below is
        // measured without rain.
        for (int i = 0; i < 60 && rain._Chuva.isPlaying; i++) Weather(rain, false, false, 0.5f);
        Assert.False(rain._Chuva.isPlaying);
        fill = river.GetCurrentBFill();
        float riverY = river.aguaRio.localPosition.y;
        Weather(rain, false, false, 10);
        // Over 10 dry seconds the reservoir must lose exactly 10 / (fillController * maxHeightLVL0
        // / 7), to 3 decimals. The river must drop less than half of 10 / (fillController * 3) of
        // its height range.
        Assert.Equal(fill - 10f / (river.fillController * river.maxHeightLVL0 / 7), river.GetCurrentBFill(), 3);
        Assert.True(riverY - river.aguaRio.localPosition.y < 0.5f * 10f / (river.fillController * 3) * (river.maxHeight - river.minHeight));

        // Wheels from the panel's button, up to the dam's three; a refused one costs nothing.
        Button addWheel = Object.FindObjectsOfType<HomeWindow_UIPrefabInfo>()
            .First(b => b.buttonType == UIHomeWindow.Items.AddWaterWheel).GetComponent<Button>();
        float money = GameManager.Money;
        // Three clicks from one wheel: two wheels are bought at half the dam's price each, and the
        // third is refused at three without charge.
        for (int i = 0; i < 3; i++) addWheel.onClick.Invoke();
        Assert.Equal(3, dam.GetWaterWheelAmount());
        Assert.Equal(money - 2 * GameScenes.Catalogue[7].GetPrice() / 2, GameManager.Money, 1);

        panel.controleVazao.value = 1;
        Weather(rain, false, false, 1);
        // Gate closed again. After one second, production must be within 2% of the Big-level dam
        // rate × 3 wheels × (fill + 0.1); a fill of 0.5 gives 1.8 times the rate.
        float expected = GameManager.GetProductionPerSecond(EnergyType.Dam, BuildLevel.Big) * 3 * (river.GetCurrentBFill() + 0.1f);
        Assert.Equal(expected, dam.GetProductionPerSecond(), expected * 0.02f);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Overfilled_level0_dam_bursts_floods_the_river_and_destroys_map2_buildings_in_the_way()
    {
        BarragemTechnology dam = DamOnMap2(true);
        SolarTechnology solar = Object.FindObjectOfType<SolarTechnology>();
        RiverController river = Object.FindObjectOfType<RiverController>();
        Chuva rain = Object.FindObjectOfType<Chuva>();
        Assert.Equal(2, solar.builtMapIndex);
        // With the solar panel built first, at the screen's centre, it must lie at a greater z
        // than the dam, in the flood's way.
        Assert.True(solar.transform.position.z > dam.transform.position.z);
        // This piece gaining a Rigidbody marks the wall falling.
        Transform wallPiece = dam.estoura[0].transform.GetChild(0);
        GameObject flood = river.aguaBarrada.GetChild(1).gameObject;

        bool burst = false, flooded = false, solarGoneBeforeDam = false, wallFell = false;
        HashSet<string> shown = new HashSet<string>();
        // Heavy rain half a second at a time, for at most 300 steps (150 s), until the dam is
        // destroyed. Each passing state is latched in a flag because the effects, the flood and
        // the buildings may be gone by the end.
        for (int i = 0; i < 300 && dam != null; i++)
        {
            Weather(rain, true, true, 0.5f);
            shown.UnionWith(Notifications());
            // A destroyed dam's fields cannot be read, so the loop stops before the flags read
            // them.
            if (dam == null) break;
            burst |= dam.efeitosEstourar.activeSelf;
            flooded |= flood.activeSelf;
            wallFell |= wallPiece.GetComponent<Rigidbody>() != null;
            // The solar panel being null while the dam still stands shows that the flood took it
            // first.
            solarGoneBeforeDam |= solar == null;
        }

        Assert.True(dam == null);
        Assert.True(burst && flooded && wallFell && solarGoneBeforeDam);
        Assert.Contains("Solar panel was destroyed", shown);
        Assert.Contains("Dam was destroyed", shown);
        // After the burst the dam level is -1 and the river sits at maxHeight. The flood object is
        // hidden again, and only the electric centrals remain of all buildings.
        Assert.Equal(-1, river.lvlBarragem);
        Assert.Equal(river.maxHeight, river.aguaRio.localPosition.y);
        Assert.False(flood.activeSelf);
        Assert.All(GameManager.GameBuildings, b => Assert.IsType<ElectricCentral>(b));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Clock_days_night_fog_forecast_rain_and_wind_follow_the_game_hours()
    {
        TestGame.Boot();
        DayManager day = Object.FindObjectOfType<DayManager>();
        Assert.Same(day, DayManager.instance);
        CicloDiaNoite cycle = day.GetComponent<CicloDiaNoite>();
        Chuva rain = Object.FindObjectOfType<Chuva>();
        float start = day.horario;
        EngineHost.Run(12, 0.5f);
        // horario counts minutes: 12 seconds in 0.5 s steps must add 60, so the game runs 5
        // minutes a second, and a day takes 288 s, or 576 steps.
        Assert.Equal(start + 60, day.horario, 2);
        // Hours and minutes, two digits each; e.g. 750 shows as 12:30.
        Assert.Equal($"{(int)day.horario / 60:00}:{(int)day.horario % 60:00}", day._DisplayHorario.text);
        Assert.Matches(@"^\d{1,2}%$", day._DisplayPrevisaoTempo.text);
        Assert.Equal("Day 1", day._DisplayDias.text);

        AudioClip clipAtDusk = null;
        bool rainAtDusk = false, eveningRain = false, rainEnded = false, rainDone = false, stormStage = false, thunder = false;
        int nights = 0, logged = EngineHost.Log.Count, forecastHour = 0, rainStart = -1, rainEnd = -1, rainLow = 0;
        HashSet<Vector3> directions = new HashSet<Vector3>();
        // At most 20 × 2880 half-second steps, 100 game days, stopping early once two nights have
        // passed and one forecast rain has been followed to its end.
        for (int i = 0; i < 20 * 2880 && !(nights >= 2 && rainDone); i++)
        {
            // State is taken before each step and compared after it, so each change (dusk, a new
            // day, rain starting or ending) is caught in the step where it happens.
            int hourBefore = (int)day.horario / 60, dia = day.dia;
            bool night = day.noite, raining = rain.iniciaChuva, playing = rain._Chuva.isPlaying;
            AudioClip clip = day.GetComponents<AudioSource>().Last().clip;
            EngineHost.Step(0.5f);
            int hour = (int)day.horario / 60;
            bool newHour = hour != hourBefore;
            directions.Add(WindControl.windDirection);
            if (day.dia != dia) Assert.Equal("Day " + day.dia, day._DisplayDias.text);
            // At dusk the current clip and whether rain was playing are kept. The 22:00 check
            // expects the clip to stay the same if rain was playing then, and crickets otherwise.
            if (!night && day.noite) { clipAtDusk = clip; rainAtDusk = playing; }
            // From 17:00 this is true once rain has been on since then; before 17:00 it is reset
            // to false.
            eveningRain = hour >= 17 && (eveningRain || rain.iniciaChuva);

            // Night at 22:00 (rain dims the light to 0.5 too), fog at 04:00, day at 07:00, no fog and the stars'
            // timeline over at 15:00.
            if (newHour && hour == 22)
            {
                nights++;
                Assert.True(day.noite);
                Assert.True(RenderSettings.ambientIntensity < (eveningRain ? 0.6f : 0.1f));
                Assert.False(cycle.estrelas.isPlaying);
                Assert.InRange(cycle.estrelas.time, 30, 31);
                Assert.Equal(new Color(0, 0, 0, 0), cycle.renderCameraColor.backgroundColor);
                Assert.Equal(rainAtDusk ? clipAtDusk : cycle.cricketsNightTime, day.GetComponents<AudioSource>().Last().clip);
            }
            // The 04:00, 07:00 and 15:00 checks skip day 1.
            if (newHour && hour == 4 && day.dia > 1)
                Assert.True(RenderSettings.fog && RenderSettings.fogDensity > 0 && cycle.skyFogImage.color.a > 0.5f);
            if (newHour && hour == 7 && day.dia > 1)
            {
                Assert.False(day.noite);
                Assert.True(cycle.estrelas.isPlaying && cycle.estrelas.time > 30);
                Assert.True(RenderSettings.ambientIntensity > 0.4f);
            }
            if (newHour && hour == 15 && day.dia > 1)
            {
                Assert.True(!RenderSettings.fog && RenderSettings.fogDensity == 0 && cycle.skyFogImage.color.a < 0.15f);
                Assert.True(!cycle.estrelas.isPlaying && cycle.estrelas.time == 0);
            }

            // A rain the forecast schedules within one dry day: it starts and ends at its hours, with the storm stage
            // (icon, thunder) from two hours before when there was time for it, its sound, and the wind it raises.
            string line = EngineHost.Log.Skip(logged).FirstOrDefault(l => l.StartsWith("Vai Chover HJ!!"));
            logged = EngineHost.Log.Count;
            Match m = line == null ? Match.Empty : Regex.Match(line, @"Horario: (\d+) Duração: (\d+)");
            // Only the first forecast seen while it is dry, and whose rain ends the same day, is
            // followed. A start of 14 with length 3 gives an end of 17 and a wind floor of 20; a
            // length of 6 or more gives a floor of 90.
            if (m.Success && rainStart < 0 && !raining && !playing && int.Parse(m.Groups[1].Value) + int.Parse(m.Groups[2].Value) < 24)
            {
                rainStart = int.Parse(m.Groups[1].Value);
                rainEnd = rainStart + int.Parse(m.Groups[2].Value);
                rainLow = rainEnd - rainStart >= 6 ? 90 : 20;
                forecastHour = hour;
            }
            if (rainStart < 0 || rainDone) continue;
            // Before the rain ends, any weather icon other than the sun counts as the storm stage,
            // and any playing clip from Relampagos counts as thunder.
            stormStage |= !rainEnded && day.Icone_Tempo.sprite != day.sprite_sol;
            thunder |= Object.FindObjectsOfType<AudioSource>().Any(a => rain.Relampagos.Contains(a.clip));
            // Rain must start at the forecast hour, and while it plays the wind must hold its
            // floor and the rain sound must be playing.
            if (!raining && rain.iniciaChuva) Assert.Equal(rainStart, hour);
            if (playing && rain._Chuva.isPlaying && !rainEnded)
            {
                Assert.True(WindControl.windSpeed >= rainLow);
                Assert.Contains(Object.FindObjectsOfType<AudioSource>(), a => a.clip == rain.Chuva_Audio && a.isPlaying);
            }
            if (raining && !rain.iniciaChuva)
            {
                // Rain must stop at the forecast end hour, with the sun icon back.
                Assert.Equal(rainEnd, hour);
                Assert.Equal(day.sprite_sol, day.Icone_Tempo.sprite);
                rainEnded = true;
            }
            if (rainEnded && !rain._Chuva.isPlaying)
            {
                // Storm and thunder must both appear exactly when the forecast came at least two
                // hours early. A forecast at 10 for rain at 14 needs both; one at 13 must not show
                // both.
                Assert.Equal(rainStart - 2 >= forecastHour, stormStage && thunder);
                rainDone = true;
            }
        }
        Assert.True(nights >= 2 && rainDone);
        // More than two distinct wind directions over the run show that the wind turns.
        Assert.True(directions.Count > 2);
        Assert.Empty(EngineHost.Errors);
    }
}
