// Blank placeholder: the shader asset the game loads (no renderer here).
Shader "RalbeLor/UI/HomeReferenceGlow" { }
