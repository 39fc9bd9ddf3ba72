// Stand-in for the TrueAmbience asset's enums (UIImageAndMaskUV and the TrueAmbience data classes).
public enum TAMovementType { Animated, Explicit }

public enum TAImageComponentType { Image, RawImage }

public enum TAOutlineEffect { Color, Width }

public enum TAAnimatorEditType { Animation, Float, Int, Bool }

public enum TAAmbientSource { Skybox, Gradient, Color }

public enum TAReflectionSource { Skybox, Custom }

public enum TAReflectionResolution { Res16, Res32, Res64, Res128, Res256, Res512, Res1024, Res2048 }

public enum TAFogMode { Linear, Exponential, ExponentialSquared }
