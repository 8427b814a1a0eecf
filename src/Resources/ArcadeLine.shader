// Plain vertex-colour shader for Draw.Flush. Everything it draws comes through
// GL with a colour on each vertex, blended over what is already on screen.
Shader "Hidden/ArcadeLine" {
    SubShader {
        Tags { "Queue" = "Overlay" "RenderType" = "Transparent" "IgnoreProjector" = "True" }
        Blend SrcAlpha OneMinusSrcAlpha
        ZWrite Off
        ZTest Always
        Cull Off

        CGINCLUDE
        #include "UnityCG.cginc"

        struct appdata {
            float4 vertex : POSITION;
            fixed4 color : COLOR;
        };
        struct v2f {
            float4 pos : SV_POSITION;
            fixed4 color : COLOR;
        };

        v2f vert(appdata v) {
            v2f o;
            o.pos = UnityObjectToClipPos(v.vertex);
            o.color = v.color;
            return o;
        }
        fixed4 frag(v2f i) : SV_Target {
            return i.color;
        }
        ENDCG

        // Pass 0: lines, glow quads, fills and text.
        Pass {
            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            ENDCG
        }
        // Pass 1: the dim quad behind the pause and help panels, black at the alpha Dim set.
        Pass {
            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            ENDCG
        }
    }
}
