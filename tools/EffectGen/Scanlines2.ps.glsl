#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif
// ROWS and COLS (0 or 1) are defined per technique by EffectGen.
uniform vec4 ps_uniforms_vec4[1];
#define _opacity ps_uniforms_vec4[0].x
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
	vec4 color = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
	vec2 odd = mod(floor(gl_FragCoord.xy), 2.0);
	float dark = max(COLS * odd.x, ROWS * odd.y);
	gl_FragColor = vec4(color.rgb * (1.0 - _opacity * dark), color.a);
}
