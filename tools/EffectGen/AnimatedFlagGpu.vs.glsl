#ifdef GL_ES
precision highp float;
precision mediump int;
#endif
// World, View and Projection take four rows each (the columns of the XNA matrices), then
// (TotalTime, Speed, Magnitude, Stiffness) and FlutterRegion.
uniform vec4 vs_uniforms_vec4[14];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
varying vec4 vTexCoord0;
varying vec4 vTexCoord1;

vec4 transform(vec4 p, int m)
{
	return vec4(dot(p, vs_uniforms_vec4[m]), dot(p, vs_uniforms_vec4[m + 1]),
		dot(p, vs_uniforms_vec4[m + 2]), dot(p, vs_uniforms_vec4[m + 3]));
}

void main()
{
	vec4 wave = vs_uniforms_vec4[12];
	vec4 region = vs_uniforms_vec4[13];
	vec4 p = vec4(vs_v0.xyz, 1.0);
	// The same wave as AnimatedFlag.UpdateDrawingMesh: only vertices strictly inside the region move.
	if (p.x > region.x && p.x < region.y && p.y > region.z && p.y < region.w)
	{
		p.z += sin(wave.x * wave.y + (p.y - p.x) / wave.w) * wave.z;
	}
	vTexCoord0 = vec4(vs_v1.xy, 0.0, 0.0);
	vTexCoord1 = vec4(p.z / wave.z / 2.0 + 0.5, vs_v2.y, 0.0, 0.0);
	gl_Position = transform(transform(transform(p, 0), 4), 8);
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
