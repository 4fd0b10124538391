// Part of the stand-in for the graphics library: text alignment.
namespace Gorgon.UI;

public enum Alignment
{
    Center
}
