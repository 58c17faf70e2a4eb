using Midas;

#pragma warning disable 1591

namespace KNmRcctuBD
{
}
