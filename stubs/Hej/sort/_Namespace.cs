// Plain stand-in: src/ only imports this namespace (`using Saxon.Hej.sort;` in src/ee/config/*.cs)
// and uses none of its types, so it is declared empty.
namespace Saxon.Hej.sort
{
}
