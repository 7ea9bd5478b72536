/*
 * Pairs a type name with an index; ToString renders a Button at index 2 as "Type: Button, Index:
 * 2".
 */
namespace Torrovio.RASL.Design.Recording.Models;

public class PathElement
{
    public string Type { get; set; }
    public int Index { get; set; }

    public PathElement(string type, int index)
    {
        Type = type;
        Index = index;
    }

    public override string ToString()
    {
        return $"Type: {Type}, Index: {Index}";
    }
}
