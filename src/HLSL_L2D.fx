// Screen lines in one colour: the positions are already in clip space.
cbuffer Data2D : register(b0)
{
    float4 diffuseCol;
};

float4 VS(float4 pos : POSITION) : SV_POSITION
{
    return pos;
}

float4 PS(float4 pos : SV_POSITION) : SV_Target
{
    return diffuseCol;
}
