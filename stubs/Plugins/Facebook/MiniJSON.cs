// Stand-in for the Facebook SDK's Facebook.MiniJSON namespace (plug-in compiled into
// Assembly-CSharp). src imports it (MainPage.cs) without naming any type from it, so the
// namespace is all it holds.

namespace Facebook.MiniJSON
{
}
