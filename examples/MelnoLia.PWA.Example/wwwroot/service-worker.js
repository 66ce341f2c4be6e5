importScripts('_content/MelnoLia.PWA/melnolia-sw.js');
