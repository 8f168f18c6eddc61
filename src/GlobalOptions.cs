/// <summary>
/// Options that outlive scene loads: music and sound, both on at the start.
/// </summary>
public class GlobalOptions
{
    public static GlobalOptions singleton = new GlobalOptions();

    public bool enableMusic = true;
    public bool enableSound = true;

    public void ToggleEnableMusic()
    {
        enableMusic = !enableMusic;
    }

    public void ToggleEnableSound()
    {
        enableSound = !enableSound;
    }
}
