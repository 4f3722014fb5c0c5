using ToolBox;

namespace ALDATO
{
}
