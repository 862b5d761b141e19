/// <summary>A voice's registry key name with the main and sub language parsed from it.</summary>
internal sealed class LocaleTriple<TVoice, TMainLanguage, TSubLanguage>
{
    public LocaleTriple(TVoice voice, TMainLanguage mainLanguage, TSubLanguage subLanguage)
    {
        Voice = voice;
        MainLanguage = mainLanguage;
        SubLanguage = subLanguage;
    }

    public TVoice Voice { get; }

    public TMainLanguage MainLanguage { get; }

    public TSubLanguage SubLanguage { get; }
}
