#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif
uniform sampler2D ps_s0;
uniform sampler2D ps_s1;
varying vec4 vTexCoord0;
varying vec4 vTexCoord1;
void main()
{
	gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * texture2D(ps_s1, vTexCoord1.xy);
}
