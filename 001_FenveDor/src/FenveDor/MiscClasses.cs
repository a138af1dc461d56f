using FenveDor;

namespace FenveDor
{
}
