/// <summary>
/// Named integer tag constants, with Zero as the enum's default value.
/// </summary>
internal enum ConstantTag : int {
    Zero = 0,
    Tag1 = 1162040064,
    Tag2 = 1162038016,
    Tag3 = 1162036304,
    Tag4 = 1162036310,
    Tag5 = 1162038096,
    Tag6 = 1162038102,
    Tag7 = 1162036224,
    Tag8 = 4539211,
}
