// Named by the simulator's SHDSL model in a using directive; it holds no types.
namespace DorroZa.Services.TaldeVik.Interfaces
{
}
