// Plain stand-in: src/ only imports this namespace (`using Saxon.Hej.ma.trie;` in src/ee/config/*.cs)
// and uses none of its types, so it is declared empty.
namespace Saxon.Hej.ma.trie
{
}
