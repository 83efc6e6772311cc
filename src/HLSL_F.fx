// Faces: plain diffuse light along lightDirection.
cbuffer Data : register(b0)
{
    row_major float4x4 worldViewProjection;
    float4 lightDirection;
    float4 diffuseCol;
};

struct VS_IN
{
    float4 pos : POSITION;
    float4 nor : NORMAL;
};

struct PS_IN
{
    float4 pos : SV_POSITION;
    float4 col : COLOR;
};

PS_IN VS(VS_IN input)
{
    PS_IN output;
    output.pos = mul(input.pos, worldViewProjection);
    float light = saturate(dot(normalize(input.nor.xyz), normalize(lightDirection.xyz)));
    output.col = float4(diffuseCol.rgb * light, diffuseCol.a);
    return output;
}

float4 PS(PS_IN input) : SV_Target
{
    return input.col;
}
