/*
 * Capitalization modes for text input: all characters, sentences, or none.
 */
namespace Obdeno
{
    public enum InputType
    {
        CapsCharacter,
        CapsSentences,
        NoCaps
    }
}
