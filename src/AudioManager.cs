using UnityEngine;

/// <summary>
/// Holds the game's voice lines and sounds and plays them through one AudioSource. The events call
/// the static methods; the one AudioManager of the scene answers them.
/// </summary>
public class AudioManager : MonoBehaviour {
    /// <summary>
    /// Set by the latest Awake, so a newer AudioManager replaces the previous one.
    /// </summary>
    public static AudioManager I;

    public AudioSource Source;

    [Header("Voice")]
    public AudioClip[] Warning;
    public AudioClip[] DungeonNumber;
    public AudioClip[] Carnie;
    public AudioClip Banker;
    public AudioClip Scout;
    public AudioClip Monkey;
    public AudioClip TutorialFerry;
    public AudioClip TutorialSunMoon;
    public AudioClip TutorialSphinx;
    public AudioClip TutorialMushroom;
    public AudioClip TutorialPoison;

    [Header("Sounds")]
    public AudioClip Artifact;
    public AudioClip CardFlip;
    public AudioClip GoGoGoPsychic;
    public AudioClip MushroomUp;
    public AudioClip MushroomDown;
    public AudioClip Spider;

    void Awake() {
        I = this;
    }

    static void play(AudioClip clip) {
        // PlayOneShot lets clips overlap on the single Source instead of stopping one another.
        I.Source.PlayOneShot(clip);
    }

    /// <summary>
    /// Indices count from 0, so a Warning array of five clips takes levels 0 to 4.
    /// </summary>
    public static void sayWarning(int level) { play(I.Warning[level]); }
    public static void sayDungeonNumber(int dungeonId) { play(I.DungeonNumber[dungeonId]); }
    public static void sayCarnie(int line) { play(I.Carnie[line]); }
    public static void sayBanker() { play(I.Banker); }
    public static void sayScout() { play(I.Scout); }
    public static void sayMonkey() { play(I.Monkey); }
    public static void sayTutorialFerry() { play(I.TutorialFerry); }
    public static void sayTutorialSunMoon() { play(I.TutorialSunMoon); }
    public static void sayTutorialSphinx() { play(I.TutorialSphinx); }
    public static void sayTutorialMushroom() { play(I.TutorialMushroom); }
    public static void sayTutorialPoison() { play(I.TutorialPoison); }

    public static void playArtifact() { play(I.Artifact); }
    public static void playCardFlip() { play(I.CardFlip); }
    public static void playGoGoGoPsychic() { play(I.GoGoGoPsychic); }
    public static void playMushroomUp() { play(I.MushroomUp); }
    public static void playMushroomDown() { play(I.MushroomDown); }
    public static void playSpider() { play(I.Spider); }
}
