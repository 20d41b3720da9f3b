/// <summary>
/// Bank loading choice: structure only (0, the default value) or all content (1).
/// </summary>
public enum AkBankContent : int
{
    AkBankContent_StructureOnly = 0,
    AkBankContent_All = 1,
}
