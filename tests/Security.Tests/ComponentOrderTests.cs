/*
 * Checks two things with three items. ConvertToComponentId turns each Kclass and Type pair into a
 * component id, and ordering by GetComponentDisplayOrder puts the Pattern item first, the Core
 * item second and the pair with no known id last.
 */
using EvdeVia.Helpers;
using Xunit;
using static EvdeVia.Helpers.ComponentHelper;
using static UiBridge.ComponentInfoData.Types;

namespace Security.Tests;

public class ComponentOrderTests
{
    [Fact]
    public void ComponentPagesListPatternBeforeCoreAndUnknownLast()
    {
        var core = new Item { Kclass = (int)EnumKClass.Core, Type = (int)EnumType.VSAPI_X64 };
        var pattern = new Item { Kclass = (int)EnumKClass.Pattern, Type = (int)EnumType.CONFIG_PTN_MANIFEST_HASH };
        // A core type code under the Pattern class is not a known component.
        var unknown = new Item { Kclass = (int)EnumKClass.Pattern, Type = (int)EnumType.VSAPI_X64 };

        Assert.Equal(ComponentIdSortedByDisplayOrder.ComponentVSAPI, ConvertToComponentId(core.Kclass, core.Type));
        Assert.Equal(ComponentIdSortedByDisplayOrder.ComponentMANIFEST, ConvertToComponentId(pattern.Kclass, pattern.Type));
        Assert.Equal(ComponentIdSortedByDisplayOrder.ComponentUnknown, ConvertToComponentId(unknown.Kclass, unknown.Type));

        // The input begins with the unknown item, so the expected order below can only come from
        // GetComponentDisplayOrder and not from the order the items were given in.
        var listed = new[] { unknown, core, pattern }.OrderBy(GetComponentDisplayOrder).ToList();
        Assert.Equal(new[] { pattern, core, unknown }, listed);
    }
}
