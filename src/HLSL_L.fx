// Edges in one colour.
cbuffer Data1 : register(b0)
{
    row_major float4x4 worldViewProjection;
    float4 diffuseCol;
};

float4 VS(float4 pos : POSITION) : SV_POSITION
{
    return mul(pos, worldViewProjection);
}

float4 PS(float4 pos : SV_POSITION) : SV_Target
{
    return diffuseCol;
}
