// The overlay's shader: PresentHandler fills the constant buffer with the world, view and
// projection matrices (transposed), and each vertex is a float4 position and a float4 colour.
cbuffer Matrices : register(b0)
{
    float4x4 World;
    float4x4 View;
    float4x4 Projection;
};

struct VertexInput
{
    float4 Position : POSITION;
    float4 Color : COLOR;
};

struct PixelInput
{
    float4 Position : SV_POSITION;
    float4 Color : COLOR;
};

PixelInput VS(VertexInput input)
{
    PixelInput output;
    output.Position = mul(mul(mul(input.Position, World), View), Projection);
    output.Color = input.Color;
    return output;
}

float4 PS(PixelInput input) : SV_Target
{
    return input.Color;
}
